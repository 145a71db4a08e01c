/*
 * Contract for a tween target: takes progress, reports duration and timescale use, validates
 * itself.
 */
namespace Hunter.UI.CoroutineTween {
    internal interface ITweenValue {
        void TweenValue(float floatPercentage);
        bool ignoreTimeScale { get; }
        float duration { get; }
        bool ValidTarget();
    }
}
