/*
 * Result screen shown after an expedition. AnimateResultsCO reveals the outcome step by step from
 * the handler's lastRolledSuccess, ExplorerPips, returnedPips, returnedResources and
 * returnedKnowledge, so it must run after an expedition completes and before another starts. Pip
 * and resource slots are child objects found once and reused.
 */
using Cat.Localization;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Age.Exploration {
    
    public class ExplorationResultPanelUI : MessagePanel {

        List<ResultPipUI> pipUIs = new List<ResultPipUI>();
        public List<ValuedIconUI> resourceUIs = new List<ValuedIconUI>();
        public GameObject discoveredBuildingGO;
        public Image discoveredBuildingImage;

        /// <summary>
        /// Debug shortcut: with debug keys enabled, M rolls results for a random pack and discards
        /// them, only exercising RollResults.
        /// </summary>
        public void Update() {
            if (TConfig.I.DebugKeysEnabled && Input.GetKeyDown(KeyCode.M)) {
                var pac = RandomUtilities.ChooseOne(Game.I.ExplorationHandler.packs);
                Game.I.ExplorationHandler.RollResults(pac);
            }
        }

        public TextUI successTextUI;
        public TextUI failureTextUI;

        /// <summary>
        /// Timing: one second after opening and one more after the headline, then 0.4 seconds per
        /// pip and 0.2 per resource. For example, 3 pips and 2 resources finish after 1 + 1 + 1.2 +
        /// 0.4 = 3.6 seconds.
        /// </summary>
        public IEnumerator AnimateResultsCO() {
            // Slots are cached on the first run. There must be at least as many ResultPipUI
            // children as pips shown, and as many ValuedIconUI children as resources returned.
            if(pipUIs.Count == 0) {
                pipUIs = GetComponentsInChildren<ResultPipUI>().ToList();
            }
            if(resourceUIs.Count == 0) {
                resourceUIs = GetComponentsInChildren<ValuedIconUI>().ToList();
            }

            pipUIs.ForEach(x => x.Hide());
            resourceUIs.ForEach(x => x.Hide());

            discoveredBuildingGO.SetActiveFast(false);
            successTextUI.SetActive(false);
            failureTextUI.SetActive(false);

            OpenMenu(false);
            yield return new WaitForSeconds(1.0f);


            // On failure, every explorer is shown and then marked dead.
            if (!Game.I.ExplorationHandler.lastRolledSuccess) {
                failureTextUI.gameObject.SetActive(true);
                yield return new WaitForSeconds(1.0f);

                var explorerPips = Game.I.ExplorationHandler.ExplorerPips;

                for (int i = 0; i < explorerPips.Count; i++) {
                    pipUIs[i].Show();
                    pipUIs[i].uiPip.CopyVisuals(explorerPips[i]);
                    yield return new WaitForSeconds(0.2f);

                    pipUIs[i].SetDead();
                    yield return new WaitForSeconds(0.2f);
                }
            } else {
                successTextUI.SetActive(true);
                yield return new WaitForSeconds(1.0f);

                var returnedPips = Game.I.ExplorationHandler.returnedPips;
                for (int i = 0; i < returnedPips.Count; i++) {
                    pipUIs[i].Show();
                    pipUIs[i].uiPip.CopyVisuals(returnedPips[i].pip);
                    yield return new WaitForSeconds(0.2f);
                    // Status priority is new, then dead, then special state, else normal, so each
                    // pair shows only one of them.
                    if (returnedPips[i].isNew) {
                        pipUIs[i].SetNew();
                    } else if (returnedPips[i].isDead) {
                        pipUIs[i].SetDead();
                    }
                    else if(returnedPips[i].ss != null) {
                        pipUIs[i].SetSS(returnedPips[i].ss);
                    }
                    else {
                        pipUIs[i].SetNormal();
                    }

                    yield return new WaitForSeconds(0.2f);
                }

                var returnedResources = Game.I.ExplorationHandler.returnedResources;
                for (int i = 0; i < returnedResources.Count; i++) {
                    resourceUIs[i].Assign(returnedResources[i].def.sprite, returnedResources[i].value);
                    resourceUIs[i].Show();
                    yield return new WaitForSeconds(0.2f);
                }

                var returnedKnowledge = Game.I.ExplorationHandler.returnedKnowledge;
                // The building icon appears only if research knowledge was rolled.
                if (returnedKnowledge.returned) {
                    discoveredBuildingGO.SetActiveFast(true);
                    discoveredBuildingImage.sprite = returnedKnowledge.def.SpecificIcon;
                }
            }
        }
    }
}
