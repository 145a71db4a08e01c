/*
 * Empty subclass of FlyingObjWithDebuff_Hotfix_Base that inherits all its behavior unchanged.
 */
namespace Solvenex {
    public class FlyingObjWithDebuff_Hotfix_10 : FlyingObjWithDebuff_Hotfix_Base {
    }
}
