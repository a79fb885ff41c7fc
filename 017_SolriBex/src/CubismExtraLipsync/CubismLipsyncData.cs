/*
 * Plain serializable data classes that describe a lipsync configuration as one tree.
 * CubismLipsyncData holds a version, a Meta block and a list of Setting entries. Each Setting
 * groups its model parameters, audio parameters, mappings between them and one PostProcessing
 * block. None of the classes has behaviour, so any consistency between fields is left to whatever
 * fills or reads them.
 */
using System.Collections.Generic;

namespace CubismExtraLipsync
{
    [System.Serializable]
    public class Meta
    {
        /// <summary>
        /// Stored separately from the length of CubismLipsyncData.Settings; nothing in these
        /// classes keeps the two counts equal.
        /// </summary>
        public int SettingCount;
        public List<DictionaryItem> Dictionary;
    }

    [System.Serializable]
    public class DictionaryItem
    {
        public string Id;
        public string Name;
    }

    [System.Serializable]
    public class CubismParameter
    {
        public string Name;
        public string Id;
        public float Min;
        public float Max;
        public float Damper;
        public int Smooth;
    }

    [System.Serializable]
    public class AudioParameter
    {
        public string Name;
        public string Id;
        public float Min;
        public float Max;
        public float Scale;
        public bool Enabled;
    }

    [System.Serializable]
    public class Target
    {
        public string Id;
        public float Value;
    }

    [System.Serializable]
    public class Mapping
    {
        /// <summary>
        /// Type and Id are free strings; Targets lists Id/Value pairs, and no code here checks that
        /// those Ids exist among a setting's parameters.
        /// </summary>
        public string Type;
        public string Id;
        public List<Target> Targets;
    }

    [System.Serializable]
    public class PostProcessing
    {
        public float BlendRatio;
        public int Smoothing;
        public float SampleRate;
    }

    [System.Serializable]
    public class Setting
    {
        public string Id;
        public string AnalysisType;
        public string UseCase;
        public List<CubismParameter> CubismParameters;
        public List<AudioParameter> AudioParameters;
        public List<Mapping> Mappings;
        /// <summary>
        /// A single block per setting rather than a list, so a setting has at most one
        /// post-processing configuration.
        /// </summary>
        public PostProcessing PostProcessing;
    }

    [System.Serializable]
    public class CubismLipsyncData
    {
        public int Version;
        public Meta Meta;
        public List<Setting> Settings;
    }
}
