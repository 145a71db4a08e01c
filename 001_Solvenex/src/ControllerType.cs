/*
 * Numbers eight controller slots 0 to 7 explicitly, with KeyBoard as 8.
 */
namespace Solvenex
{
public enum ControllerType
{
    Controller_1 = 0,
    Controller_2 = 1,
    Controller_3 = 2,
    Controller_4 = 3,
    Controller_5 = 4,
    Controller_6 = 5,
    Controller_7 = 6,
    Controller_8 = 7,
    KeyBoard = 8
}
}
