/*
 * Declares thirty permission types, each an empty subclass of FxPermission, so a permission is
 * told apart only by its type and by the FxClass attribute on it. Each attribute puts the type
 * into one of three PermissionCategory values: nine use Visualization, fourteen use Domes and
 * seven use Units. Four of them also set HideNode to true. The classes hold no state and need no
 * call order, and a new permission follows the same pattern of an empty subclass with its own
 * attribute.
 */
using CymeNix.Framework;

namespace CymeNix.Supervisor.Security
{
    /// <summary>
    /// Visualization category; like every type here it declares no members, so only the class name
    /// and this attribute set it apart.
    /// </summary>
    [FxClass(Category = PermissionCategory.Visualization)]
    public class SpvLiveVideoPermission : FxPermission
    {
    }

    /// <summary>
    /// Category is Visualization, the same as SpvLiveVideoPermission, not the Domes category that
    /// the class name suggests.
    /// </summary>
    [FxClass(Category = PermissionCategory.Visualization)]
    public class SpvDomesPermission : FxPermission
    {
    }

    /// <summary>
    /// Domes category with HideNode set, the same pair of settings used by SpvStatesPermission and
    /// SpvMisarelGraphPermission.
    /// </summary>
    [FxClass(Category = PermissionCategory.Domes, HideNode = true)]
    public class SpvSaveDomeChangesPermission : FxPermission
    {
    }

    [FxClass(Category = PermissionCategory.Domes, HideNode = true)]
    public class SpvStatesPermission : FxPermission
    {
    }

    [FxClass(Category = PermissionCategory.Visualization)]
    public class SpvOutputsPermission : FxPermission
    {
    }

    [FxClass(Category = PermissionCategory.Domes)]
    public class SpvPresetsPermission : FxPermission
    {
    }

    /// <summary>
    /// HideNode=true is written without spaces but sets the same flag as on the other hidden
    /// permissions.
    /// </summary>
    [FxClass(Category = PermissionCategory.Domes, HideNode=true)]
    public class SpvMisarelGraphPermission : FxPermission
    {
    }

    [FxClass(Category = PermissionCategory.Visualization)]
    public class SpvRecordedVideoPermission : FxPermission
    {
    }

    [FxClass(Category = PermissionCategory.Domes)]
    public class SpvEventLogPermission : FxPermission
    {
    }

    [FxClass(Category = PermissionCategory.Domes)]
    public class SpvLiveExportPermission : FxPermission
    {
    }

    [FxClass(Category = PermissionCategory.Domes)]
    public class SpvRecordedExportPermission : FxPermission
    {
    }

    [FxClass(Category = PermissionCategory.Domes)]
    public class SpvTakePicturesPermission : FxPermission
    {
    }

    /// <summary>
    /// First of the seven permissions in the Units category.
    /// </summary>
    [FxClass(Category = PermissionCategory.Units)]
    public class SpvUnitsConfigurationPermission : FxPermission
    {
    }

    [FxClass(Category = PermissionCategory.Units)]
    public class SpvUnitConfigurationSectionPermission : FxPermission
    {
    }

    [FxClass(Category = PermissionCategory.Visualization)]
    public class SpvMonitorSectionPermission : FxPermission
    {
    }

    [FxClass(Category = PermissionCategory.Domes)]
    public class SpvMonitorSavingPermission : FxPermission
    {
    }

    [FxClass(Category = PermissionCategory.Domes)]
    public class SpvCheckCamerasSectionPermission : FxPermission
    {
    }

    [FxClass(Category = PermissionCategory.Visualization)]
    public class SpvDownloadVideoSectionPermission : FxPermission
    {
    }

    [FxClass(Category = PermissionCategory.Units)]
    public class SpvTracesLogSectionPermission : FxPermission
    {
    }

    [FxClass(Category = PermissionCategory.Visualization)]
    public class SpvUnitCommentPermission : FxPermission
    {
    }

    [FxClass(Category = PermissionCategory.Domes)]
    public class SpvPatrolSectionPermission : FxPermission
    {
    }

    [FxClass(Category = PermissionCategory.Units)]
    public class SpvUpgradesPermission : FxPermission
    {
    }

    [FxClass(Category = PermissionCategory.Domes)]
    public class SpvPatrolActionsPermission : FxPermission
    {
    }

    [FxClass(Category = PermissionCategory.Domes)]
    public class SpvReferenceImagePermission : FxPermission
    {
    }

    [FxClass(Category = PermissionCategory.Domes)]
    public class SpvExportRemoteVideoPermission : FxPermission
    {
    }

    [FxClass(Category = PermissionCategory.Units)]
    public class SpvViewUnitPasswordPermission : FxPermission
    {
    }

    [FxClass(Category = PermissionCategory.Units)]
    public class SpvManageUnitPermission : FxPermission
    {
    }

    [FxClass(Category = PermissionCategory.Visualization)]
    public class SpvRemoteAudioPermission : FxPermission
    {
    }

    /// <summary>
    /// The only Units permission with HideNode set; the other three hidden ones are all in Domes.
    /// </summary>
    [FxClass(Category = PermissionCategory.Units, HideNode = true)]
    public class SpvApplicationConfigurationPermission : FxPermission
    {
    }

    /// <summary>
    /// Last type in the file, in the Visualization category.
    /// </summary>
    [FxClass(Category = PermissionCategory.Visualization)]
    public class SpvManageNewsPermission : FxPermission
    {
    }
}
