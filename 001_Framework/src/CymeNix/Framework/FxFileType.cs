/*
 * Names the kinds of stored file; FxFile derives each kind's folder from it.
 */
namespace CymeNix.Framework
{
    public enum FxFileType
    {
        VideoFile,
        PhotoFile,
        VAVFile,
        ReportFile,
        RefImage,
        RecRefImage,
        UnitTraces,
        PatrolReports,
        UnitConf
    }

}
