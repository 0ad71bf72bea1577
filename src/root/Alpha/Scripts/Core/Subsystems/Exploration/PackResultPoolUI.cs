/*
 * Shows a list of pack results in pre-made child slots and hides the unused ones.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Age.Exploration {
    public class PackResultPoolUI : GameUIElement {
        List<PackResultUI> resultUis;

        public void SetResults(List<PackResult> packResults) {
            if(resultUis == null) {
                // Passing true also finds inactive children, so slots that start disabled are
                // included; there must be at least as many slots as results.
                resultUis = GetComponentsInChildren<PackResultUI>(true).ToList();
            }

            resultUis.ForEach(x => x.Hide());

            for (int i = 0; i < packResults.Count; i++) {
                var packResult = packResults[i];
                resultUis[i].SetResult(packResult);
                resultUis[i].Show();
            }
        }

        public void RemoveResults() {
            if (resultUis == null) {
                resultUis = GetComponentsInChildren<PackResultUI>(true).ToList();
            }

            resultUis.ForEach(x => x.Hide());
        }

    }
}
