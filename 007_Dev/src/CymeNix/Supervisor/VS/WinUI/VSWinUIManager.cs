/*
 * Registers three content types with the given SpvWinUIManager in its constructor, passing each
 * one's viewer class to both AddContentViewers and AddContentEditors, so one class serves as
 * viewer and editor.
 */
namespace CymeNix.Supervisor.VS.WinUI
{
    public class VSWinUIManager
    {
        public VSWinUIManager(Supervisor.WinUI.SpvWinUIManager spvWinUIManager)
        {
            spvWinUIManager.AddContentViewers(typeof(VSUnitInfo), typeof(VSUnitInfoContentViewer));
            spvWinUIManager.AddContentEditors(typeof(VSUnitInfo), typeof(VSUnitInfoContentViewer));

            spvWinUIManager.AddContentViewers(typeof(VSUnitCamerasInfo), typeof(VSUnitCamerasInfoContentViewer));
            spvWinUIManager.AddContentEditors(typeof(VSUnitCamerasInfo), typeof(VSUnitCamerasInfoContentViewer));            
            
            // The anomaly list type comes from the shared Supervisor.UI namespace, yet is paired
            // here with the VS-specific VSAnomalyListContentViewer.
            spvWinUIManager.AddContentViewers(typeof(Supervisor.UI.SpvAnomalyList), typeof(VSAnomalyListContentViewer));
            spvWinUIManager.AddContentEditors(typeof(Supervisor.UI.SpvAnomalyList), typeof(VSAnomalyListContentViewer));            
        }        
    }
}
