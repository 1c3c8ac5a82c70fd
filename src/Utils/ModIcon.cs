/*
 * Reads the embedded icon PNG into a texture and returns a sprite covering the whole texture,
 * pivoted at its centre. A missing resource or undecodable data throws InvalidOperationException.
 */
using System;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace ShrineBag.Utils
{
    internal static class ModIcon
    {
        public static Sprite Load()
        {
            using Stream iconStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("ShrineBag.icon.png")
                ?? throw new InvalidOperationException("Embedded mod icon resource was not found.");
            using MemoryStream iconData = new();

            iconStream.CopyTo(iconData);

            // The 2x2 size is only a starting size; LoadImage resizes the texture to the image's
            // own dimensions.
            Texture2D iconTexture = new(2, 2, TextureFormat.RGBA32, mipChain: false);
            if (!ImageConversion.LoadImage(iconTexture, iconData.ToArray(), markNonReadable: true))
            {
                // The texture that failed to load is destroyed before throwing.
                UnityEngine.Object.Destroy(iconTexture);
                throw new InvalidOperationException("Failed to load mod icon.");
            }

            iconTexture.name = "FenteDex_ShrineBagIcon";
            return Sprite.Create(iconTexture,
                new Rect(0f, 0f, iconTexture.width, iconTexture.height),
                new Vector2(0.5f, 0.5f));
        }
    }
}
