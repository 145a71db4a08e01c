/*
 * Registers itself as the network manager's sensitive word filter in Awake and initialises the
 * shared DFA helper with a lexicon path in Start. All three filter methods pass the text to the
 * same helper and ignore uniqueId; they are virtual so subclasses can replace them.
 */
using UnityEngine;
using Hunter.Tool.DFA;

namespace Solvenex
{
    public class SensitiveWordFilterCtrl : MonoBehaviour
    {
        protected virtual void Awake()
        {
            NetworkMgr.sensitiveWordFilter = this;
        }
        protected virtual void Start()
        {
            DFAHelper.Instance.InitHelper("DFA/sensitive_lexicon");
        }

        public virtual string FilterSensitiveWords(string originContent, string uniqueId)
        {
            return DFAHelper.Instance.Filter(originContent);
        }

        public virtual string FilterSensitiveWord_Chat(string originContent, string uniqueId)
        {
            return DFAHelper.Instance.Filter(originContent);
        }

        public virtual string FilterSensitiveWord_Name(string originContent, string uniqueId)
        {
            return DFAHelper.Instance.Filter(originContent);
        }
    }
}
