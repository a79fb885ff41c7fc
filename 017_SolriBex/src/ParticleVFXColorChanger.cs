/*
 * Recolours every ParticleSystem and TrailRenderer under this object by building a palette of
 * their distinct colours and replacing each palette colour with an edited target. Setup fills the
 * child lists and calls GetAllColor, which rebuilds colorData with one from/to pair per colour
 * group, each pair starting as an identity mapping. MultiplierChanged derives each target from its
 * source with per-channel multipliers, and ApplyNewColor writes the targets back to start colours,
 * colour-over-lifetime gradients and trail colours. Matching in both passes uses IsSameColor, so
 * threshold must be the same when colours are collected and when they are applied.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ParticleVFXColorChanger : MonoBehaviour
{
    public bool changeParticles = true;
    public bool changeTrails = true;
    public List<ColorChangerData> colorData;

    /// <summary>
    /// Filled by Setup from all children, inactive ones excluded; ApplyNewColor walks these lists,
    /// so Setup must run first.
    /// </summary>
    public List<ParticleSystem> allParticleSystems;
    public List<TrailRenderer> allTrails;

    /// <summary>
    /// Largest RGB distance, in 0 to 1 channel units, at which two colours count as the same
    /// palette entry.
    /// </summary>
    public float threshold = 0.15f;
    public float rMultiplier = 1;
    public float gMultiplier = 1;
    public float bMultiplier = 1;

    public void Setup()
    {
        allParticleSystems = GetComponentsInChildren<ParticleSystem>().ToList();
        allTrails = GetComponentsInChildren<TrailRenderer>().ToList();

        GetAllColor();

    }

    public void GetAllColor()
    {
        // The palette is rebuilt from scratch, so edits made to earlier to colours are lost.
        colorData = new List<ColorChangerData>();
        
        // Particle
        if (changeParticles)
            GetParticlesColor();


        // Trail
        if (changeTrails)
        {
            foreach (TrailRenderer item in allTrails)
            {
                CheckAndAdd(item.startColor);
                CheckAndAdd(item.endColor);


                foreach (GradientColorKey key in item.colorGradient.colorKeys)
                {
                    CheckAndAdd(key.color);
                }
            }
        }
    }

    void GetParticlesColor()
    {
        foreach (ParticleSystem ps in allParticleSystems)
        {
            ParticleSystem.MainModule main = ps.main;
            ParticleSystem.ColorOverLifetimeModule colorOverLifetimeModule = ps.colorOverLifetime;
            // Start-colour modes other than the four handled here add nothing to the palette.
            switch (main.startColor.mode)
            {
                case ParticleSystemGradientMode.Color:
                    CheckAndAdd(main.startColor.color);
                    break;
                case ParticleSystemGradientMode.TwoColors:
                    CheckAndAdd(main.startColor.colorMin);
                    CheckAndAdd(main.startColor.colorMax);
                    break;
                case ParticleSystemGradientMode.Gradient:
                    foreach (GradientColorKey key in main.startColor.gradient.colorKeys)
                    {
                        CheckAndAdd(key.color);
                    }
                    break;
                case ParticleSystemGradientMode.TwoGradients:
                    foreach (GradientColorKey key in main.startColor.gradientMin.colorKeys)
                    {
                        CheckAndAdd(key.color);
                    }
                    foreach (GradientColorKey key in main.startColor.gradientMax.colorKeys)
                    {
                        CheckAndAdd(key.color);
                    }
                    break;


            }

            // Only Gradient and TwoGradients lifetime modes are read; gradient alpha keys are not
            // collected.
            if (colorOverLifetimeModule.enabled)
            {
                switch (colorOverLifetimeModule.color.mode)
                {
                    case ParticleSystemGradientMode.Gradient:
                        foreach (GradientColorKey key in colorOverLifetimeModule.color.gradient.colorKeys)
                        {
                            CheckAndAdd(key.color);
                        }
                        break;
                    case ParticleSystemGradientMode.TwoGradients:
                        foreach (GradientColorKey key in colorOverLifetimeModule.color.gradientMin.colorKeys)
                        {
                            CheckAndAdd(key.color);
                        }
                        foreach (GradientColorKey key in colorOverLifetimeModule.color.gradientMax.colorKeys)
                        {
                            CheckAndAdd(key.color);
                        }
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Adds a colour only if no existing entry matches it, so the first colour seen stands for
    /// every later near match and the order of systems and trails decides which value is kept.
    /// </summary>
    private void CheckAndAdd(Color myColor)
    {
        if (colorData.FindIndex((x) => IsSameColor(x.from, myColor)) == -1)
        {
            colorData.Add(new ColorChangerData()
            {
                from = myColor,
                to = myColor
            });
        }
    }

    /// <summary>
    /// Needs colorData to hold the palette built by GetAllColor; colours that match no entry are
    /// left as they are.
    /// </summary>
    public void ApplyNewColor()
    {
        // Particle
        if (changeParticles)
            ChangeParticleColor();

        // Trail
        if (changeTrails)
        {
            foreach (TrailRenderer item in allTrails)
            {
                Color newColorStart;
                if (CheckAndChange(item.startColor, out newColorStart))
                {
                    item.startColor = newColorStart;
                }

                Color newColorEnd;
                if (CheckAndChange(item.endColor, out newColorEnd))
                {
                    item.endColor = newColorEnd;
                }

                // The gradient is always reassigned, with unmatched keys copied unchanged.
                item.colorGradient = ChangeGradient(item.colorGradient);
            }
        }
    }

    public void ChangeParticleColor()
    {
        foreach (ParticleSystem ps in allParticleSystems)
        {
            ParticleSystem.MainModule main = ps.main;
            // MinMaxGradient is a struct, so edits go to this copy and only take effect when it is
            // assigned back to main.startColor below.
            ParticleSystem.MinMaxGradient mainStartColor = main.startColor;
            ParticleSystem.ColorOverLifetimeModule colorOverLifetimeModule = ps.colorOverLifetime;
            ParticleSystem.MinMaxGradient minMaxGradientOverLifetime = colorOverLifetimeModule.color;

            switch (main.startColor.mode)
            {
                case ParticleSystemGradientMode.Color:
                    Color NewColor;
                    if (CheckAndChange(mainStartColor.color, out NewColor))
                    {
                        mainStartColor.color = NewColor;
                    }
                    break;
                case ParticleSystemGradientMode.TwoColors:
                    Color newColorMin;
                    if (CheckAndChange(mainStartColor.colorMin, out newColorMin))
                    {
                        mainStartColor.colorMin = newColorMin;
                    }

                    Color newColorMax;
                    if (CheckAndChange(mainStartColor.colorMax, out newColorMax))
                    {
                        mainStartColor.colorMax = newColorMax;
                    }

                    break;
                case ParticleSystemGradientMode.Gradient:
                    mainStartColor.gradient = ChangeGradient(mainStartColor.gradient);
                    break;
                case ParticleSystemGradientMode.TwoGradients:
                    mainStartColor.gradientMin = ChangeGradient(mainStartColor.gradientMin);
                    mainStartColor.gradientMax = ChangeGradient(mainStartColor.gradientMax);
                    break;
            }

            // When the lifetime module is disabled the copy stays unmodified and is written back
            // as it was.
            if (colorOverLifetimeModule.enabled)
            {
                switch (colorOverLifetimeModule.color.mode)
                {
                    case ParticleSystemGradientMode.Gradient:
                        minMaxGradientOverLifetime.gradient = ChangeGradient(colorOverLifetimeModule.color.gradient);
                        break;
                    case ParticleSystemGradientMode.TwoGradients:
                        minMaxGradientOverLifetime.gradientMin = ChangeGradient(colorOverLifetimeModule.color.gradientMin);
                        minMaxGradientOverLifetime.gradientMax = ChangeGradient(colorOverLifetimeModule.color.gradientMax);
                        break;
                }
            }


            main.startColor = mainStartColor;
            colorOverLifetimeModule.color = minMaxGradientOverLifetime;
        }
    }


    /// <summary>
    /// Returns false and white when no palette entry matches; otherwise returns the target colour
    /// of the first matching entry.
    /// </summary>
    private bool CheckAndChange(Color colorToChange, out Color newColor)
    {
        newColor = Color.white;
        int index = colorData.FindIndex((x) => IsSameColor(x.from, colorToChange));
        if (index != -1)
        {
            newColor = ChangeHUE(colorToChange, colorData[index].to); 
            return true;
        }
        return false;
    }

    /// <summary>
    /// Builds a new Gradient with the same key times and alpha keys, replacing each matching colour
    /// key with its palette target.
    /// </summary>
    Gradient ChangeGradient(Gradient toChange)
    {
        Gradient newGradient = new Gradient();

        GradientAlphaKey[] alphaKeys = toChange.alphaKeys;
        GradientColorKey[] colorKeys = toChange.colorKeys;

        GradientColorKey[] modifyingColorKeys = new GradientColorKey[colorKeys.Length];

        for (int i = 0; i < colorKeys.Length; i++)
        {
            GradientColorKey colorKey = colorKeys[i];
            // Both colours go through a six-digit hex round trip, which rounds each channel to 8
            // bits and sets alpha to 1, so the alpha test in IsSameColor always passes here,
            // unlike in CheckAndChange.
            int index = colorData.FindIndex((x) => IsSameColor(HexToColor(ColorUtility.ToHtmlStringRGB(x.from)), HexToColor(ColorUtility.ToHtmlStringRGB(colorKey.color))));
            if (index == -1)
            {
                modifyingColorKeys[i] = colorKey;
                continue;
            }

            GradientColorKey newColorKey = new GradientColorKey(ChangeHUE(colorKey.color, colorData[index].to), colorKey.time);
            modifyingColorKeys[i] = newColorKey;
        }
        newGradient.SetKeys(modifyingColorKeys, alphaKeys);
        return newGradient;
    }


    /// <summary>
    /// A hex string that fails to parse leaves the colour as all zeros, transparent black.
    /// </summary>
    Color HexToColor(string hex)
    {
        Color returnColor = new Color();
        ColorUtility.TryParseHtmlString("#" + hex, out returnColor);
        return returnColor;
    }
    /// <summary>
    /// Returns the target colour as it is, alpha included, ignoring the old colour.
    /// </summary>
    public Color ChangeHUE(Color oldColor, Color newColor)
    {
        return newColor;
    }

    /// <summary>
    /// Alphas must match exactly and the RGB distance must be below threshold: with threshold 0.15,
    /// red (1, 0, 0) and (0.9, 0.05, 0) are sqrt(0.0125), about 0.11 apart, so they count as the
    /// same.
    /// </summary>
    public bool IsSameColor(Color a, Color b)
    {
        if (a.a != b.a)
            return false;

        if (CalculateColorDistance(a, b) < threshold)
            return true;

        return false;
    }

    /// <summary>
    /// Euclidean distance over RGB only, ranging from 0 to sqrt(3), about 1.73.
    /// </summary>
    private float CalculateColorDistance(Color c1, Color c2)
    {
        float deltaR = c1.r - c2.r;
        float deltaG = c1.g - c2.g;
        float deltaB = c1.b - c2.b;
        return Mathf.Sqrt((deltaR * deltaR) + (deltaG * deltaG) + (deltaB * deltaB));
    }


    /// <summary>
    /// Overwrites each target's RGB from its source, keeping the target's alpha: from (0.8, 0.4,
    /// 0.2) with rMultiplier 1.5 gives r = Clamp01(1.2) = 1, while g and b keep 0.4 and 0.2 at
    /// multipliers of 1.
    /// </summary>
    public void MultiplierChanged()
    {
        foreach (ColorChangerData data in colorData)
        {
            // ColorChangerData is a class, so setting fields of its to colour inside the foreach
            // changes the stored entry.
            data.to.r = Mathf.Clamp01(data.from.r * rMultiplier);
            data.to.g = Mathf.Clamp01(data.from.g * gMultiplier);
            data.to.b = Mathf.Clamp01(data.from.b * bMultiplier);
        }
    }


}

/// <summary>
/// One palette entry: a colour collected from the effects and the colour that replaces it.
/// </summary>
[System.Serializable]
public class ColorChangerData
{
    public Color from;
    public Color to;
}
