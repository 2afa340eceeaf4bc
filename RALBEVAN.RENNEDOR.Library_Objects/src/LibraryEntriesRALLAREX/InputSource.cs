/*
 * Lists fifteen selectable input sources with integer values 0 to 14: eight single channels, then
 * four paired mono entries, then three noise entries.
 */
namespace RALBEVAN.RENNEDOR.Library_Objects.LibraryEntriesRALLAREX
{
    using System.Xml.Serialization;

    using RALBEVAN.RENNEDOR.Library_Objects.BaseObjects;

    #region Enums
    public enum InputSource : int
    {
        InputChan1 = 0,
        InputChan2,
        InputChan3,
        InputChan4,
        InputChan5,
        InputChan6,
        InputChan7,
        InputChan8,
        InputMono_1_2,
        InputMono_3_4,
        InputMono_5_6,
        InputMono_7_8,
        InputPinkNoise,
        InputSineNoise,
        InputPinkNoiseLimited
    }
    #endregion
}
