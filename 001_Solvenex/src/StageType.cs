namespace Solvenex
{
    /// <summary>
    /// Normal is value 0 and is the default stage type.
    /// </summary>
    public enum StageType
    {
        Normal, //常规地图
        DLC    //DLC地图
    }
}
