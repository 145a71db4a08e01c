namespace Solvenex
{
    /// <summary>
    /// A flag stored as an int in PlayerPrefs (for example "crossplay"): 0 off, 1 on. The member
    /// spelling is the callers'.
    /// </summary>
    public enum BoolNumber
    {
        False,
        Ture
    }
}
