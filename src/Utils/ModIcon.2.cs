/*
 * Reads the embedded PNG resource into a texture and wraps it in a full-size sprite with a centred
 * pivot, for the options menu icon.
 */
using System;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace ShrineBag.Utils;

internal static class ModIcon
{
    public static Sprite Load()
    {
        using var iconStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("ShrineBag.icon.png")
                               ?? throw new InvalidOperationException("Embedded mod icon resource was not found.");
        using var memoryStream = new MemoryStream();
        iconStream.CopyTo(memoryStream);

        // The 2x2 size is a placeholder; LoadImage resizes the texture to the image, and true
        // marks it non-readable after upload.
        var texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
        if (!texture.LoadImage(memoryStream.ToArray(), true))
        {
            // The texture is destroyed before throwing so a failed load leaves no texture behind.
            UnityEngine.Object.Destroy(texture);
            throw new InvalidOperationException("Failed to load mod icon.");
        }

        texture.name = "FenteDex_ShrineBagIcon";
        return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
    }
}
