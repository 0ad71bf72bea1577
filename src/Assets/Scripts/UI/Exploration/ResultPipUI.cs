/*
 * Shows one pip in exploration results. The figure comes from the pip's definition, and its fate
 * is shown by animation: dance for new, dead, idle for normal, stun for a special state.
 */
using UnityEngine;

namespace Age.Exploration
{
    public class ResultPipUI : GameUIElement
    {
        public UIPip uiPip;

        public void AssignPip(Pipo pip)
        {
            uiPip.SetDefinition(pip.definition);
        }

        public void SetNew()
        {
            uiPip.PlayAnimation(AnimChoice.Dance);
        }

        public void SetDead()
        {
            uiPip.PlayAnimation(AnimChoice.Dead);
        }

        public void SetNormal()
        {
            uiPip.PlayAnimation(AnimChoice.Idle);
        }

        /// <summary>
        /// Every special state plays the same Stun animation, whichever definition is passed.
        /// </summary>
        public void SetSS(CreatureSpecialStateDefinition ss)
        {
            uiPip.PlayAnimation(AnimChoice.Stun);
        }
    }
}
