namespace Solvenex
{
/// <summary>
/// Each member selects one animation set for a character.
/// </summary>
public enum CharaAnimType
{
    CharaDog,       //Dog动画
    CharaFrog,      //Frog动画
    CharaShadow,    //Shadow动画
    CharaYoyo       //Yoyo动画
}
}
