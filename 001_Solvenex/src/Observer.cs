/*
 * Every implementer must supply onNotify, which takes an ObEvent, and ClearSelfFromSub.
 */
namespace Solvenex
{
    public interface  Observer{
        void onNotify(ObEvent obEvent);
        void ClearSelfFromSub();
    }   
}
