/*
 * Empty subclass of Anim_PenetratingArrow_Hotfix_Base that inherits all its behavior unchanged.
 */
namespace Solvenex {
    public class Anim_PenetratingArrow_Hotfix_8 : Anim_PenetratingArrow_Hotfix_Base {
    }
}
