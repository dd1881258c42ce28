/*
 * Fixed identifiers with explicit values listed out of numeric order; Unknown is -1, so the
 * default value 0 matches no member.
 */
namespace Melnoro.IKPBasis
{
    /// <summary>
    /// Уникальные идентификаторы сущности
    /// </summary>
    public enum DicDefinitionIDs
    {
        Unknown = -1,

        MelnoroAnalog = 200354,
        MelnoroInputTS = 200352,
        MelnoroOutputTU = 200353,
        MelnoroSpecial = 200357,

        MelnoroAnalog155 = 200403,
        MelnoroAnalog50 = 200401,
        MelnoroInputTS49 = 200402,
        MelnoroOutputTU47 = 200277,
        MelnoroOutputDTU = 200443,
        MelnoroDTSIU = 200483,
        MelnoroHarmonic29 = 200259,
        MelnoroArhive13 = 200256,
    }
}
