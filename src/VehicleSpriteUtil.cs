using UnityEngine;

/// <summary>
/// Sets up the vehicle recolour material: the livery mask picks which of the three colours tints
/// each part of the sprite, the specular map adds the shine, and brightness scales the result.
/// </summary>
public static class VehicleSpriteUtil
{
    public static void SetupColours(Material material, Texture2D mask, Texture2D specular, Color primary, Color trim, Color detail, float brightness)
    {
        material.SetTexture("_MaskTex", mask);
        material.SetTexture("_SpecularTex", specular);
        material.SetColor("_PrimaryColor", primary);
        material.SetColor("_TrimColor", trim);
        material.SetColor("_DetailColor", detail);
        material.SetFloat("_Brightness", brightness);
    }
}
