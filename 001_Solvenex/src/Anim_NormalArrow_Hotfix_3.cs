/*
 * Empty subclass of Anim_NormalArrow_Hotfix_Base that inherits all its behavior unchanged.
 */
namespace Solvenex {
    public class Anim_NormalArrow_Hotfix_3 : Anim_NormalArrow_Hotfix_Base {
    }
}
