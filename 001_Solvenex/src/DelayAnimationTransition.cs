/*
 * Waits delayTime seconds of scaled time, then cross-fades the Animator on the same object to
 * animStateName over fadeTime, just once.
 */
using UnityEngine;

namespace Solvenex
{
/// <summary>
/// 延时动画切换
/// 贴到带有animator上
/// 指定delayTime  fadeTime  animStateName
/// 长度为delayTime + fadeTime
/// </summary>
public class DelayAnimationTransition : MonoBehaviour {

    public float delayTime;
    public float fadeTime;
    public string animStateName;

    float _timer;
    Animator _animator;
    bool _isTransition;

	void Start () {
        _animator = GetComponent<Animator>();
	}
	
	void Update () {
		if(_isTransition)
        {
            return;
        }

        // The cross-fade fires on the first Update after the timer reaches delayTime. A delayTime
        // of 0 fires it on the very first Update.
        if(_timer < delayTime)
        {
            _timer += Time.deltaTime;
        }
        else
        {
            _isTransition = true;
            _animator.CrossFade(animStateName, fadeTime);
        }
	}
}
}
