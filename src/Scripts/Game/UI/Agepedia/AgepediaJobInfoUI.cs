/*
 * Fills the Agepedia job panel with the job type text and class, every building whose
 * jobDefinition is this job, and, for professions only, the training cost shown through an
 * ActionCostUI.
 */
using UnityEngine;

public class AgepediaJobInfoUI : AgepediaCustomInfoUI
{
    public InfoContainerUI typeUI;
    public InfoContainerUI workingInUI;
    public InfoContainerUI trainingCostUI;
    public ActionCostUI trainingActionCostUI;
    public void SetDefinition(JobDefinition jobDef)
    {
        // Type
        typeUI.SetTitle("type", "info_job_type", true);
        typeUI.AddTextItem("job_type_" + jobDef.jobDefType);
        typeUI.AddItem(jobDef.ClassDefinition);

        // Job buildings
        workingInUI.SetTitle("arrow", "info_job_workingin", true);
        // Scans all building definitions, not only unlocked ones, and matches by reference.
        foreach (var bDef in ListUtilities.LWhere(Game.I.buildingsHandler.GetAllDefinitions_NoAlloc(), b => b.jobDefinition == jobDef))
        {
            workingInUI.AddItem(bDef);
        }

        // Training
        trainingCostUI.SetActive(jobDef.IsProfession);
        if (jobDef.IsProfession)
        {
            trainingCostUI.SetTitle("trainprofession", "info_job_training", true);
            trainingActionCostUI.SetActionCost(jobDef.trainingCost);
        }
        typeUI.RefreshFitters();
    }
}
