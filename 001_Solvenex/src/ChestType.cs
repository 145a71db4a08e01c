namespace Solvenex
{
/// <summary>
/// The order runs from the most common chest to the rarest, and Locked is last.
/// </summary>
public enum ChestType
{
    Wooden, //普通宝箱
    Silver, //金银宝箱
    Golden, //黄金宝箱
    Great_Golden, //圣王之箱
    Demon, //触手怪宝箱
    Locked //未开启的未知宝箱
}
}
