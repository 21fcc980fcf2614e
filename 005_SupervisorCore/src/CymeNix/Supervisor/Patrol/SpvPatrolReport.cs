/*
 * Builds an HTML report for one patrol run, writes it to the report file named by the patrol
 * event, and can then email it. CreateReport is the entry point. When called on the framework
 * thread, it re-dispatches itself in the background. Otherwise it writes the head and style block,
 * then the general section through AddGeneralData, which also returns the patrol's tasks.
 * OrganizeMessages groups the run's traces by task type, and CreateReport writes one section per
 * task, turning marked diagnostic messages into camera tables through PaintDiagnosticTable. If
 * mailing is enabled, CreateNoLinkHTML may first produce a copy with links and images removed, and
 * the first stored SMTP configuration is used to send it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml.Serialization;
using System.ComponentModel;
using System.IO;

using CymeNix.Supervisor.Objects;
using CymeNix.Supervisor.Video;
using CymeNix.Supervisor.Events;

using CymeNix.Framework;
using CymeNix.Framework.Reflection;

namespace CymeNix.Supervisor.Patrol
{
	public class SpvPatrolReport
	{
        #region public constants
        /// <summary>
        /// Marker text searched for inside a trace string; a message containing it is kept raw and
        /// later replaced by a diagnostic table for the unit whose id is the message's last
        /// space-separated word.
        /// </summary>
        public const string PaintDiagnosticTableKey = "!strPaintDiagnosticTableKey";
        #endregion

        #region private attributes
		/// <summary>
		/// Source of the patrol, the report id and the report file path; every report method reads
		/// it, so it must be set before CreateReport runs.
		/// </summary>
		private SpvPatrolEvent patrolEvent;
		/// <summary>
		/// Six non-breaking spaces used as the indent in front of each "- " list item of the
		/// general section.
		/// </summary>
		private string tabStr = "&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;";
        /// <summary>
        /// Built lazily on the first CreateReport call and reused afterwards; CreateReportCallback
        /// needs this same instance to call EndInvoke.
        /// </summary>
        private CreateReportDelegate createReportDelegate;
        /// <summary>
        /// Cached completion callback handed to BeginInvoke, also created on first use.
        /// </summary>
        private AsyncCallback createReportCallback;
        #endregion

        #region constructors
        public SpvPatrolReport(SpvPatrolEvent patrolEvent)
        {
            this.patrolEvent = patrolEvent;
        }
        #endregion

        #region private functions

        #region private create report functions
        /// <summary>
        /// Writes the CSS block inside HEAD; the classes texto and error and the H1/H2 and p rules
        /// defined here are the ones every other writer in this class relies on.
        /// </summary>
        private void InsertStyle(StreamWriter writer)
        {
            writer.WriteLine("<STYLE type=\"text/css\">");
            writer.WriteLine("a:link{ color: #8080FF; text-decoration: none}");
		    writer.WriteLine("a:visited{ color: #FF00FF; text-decoration: none}");
            writer.WriteLine("BODY { ");
            writer.WriteLine("  SCROLLBAR-FACE-COLOR: #aaadb3;");
		    writer.WriteLine("  SCROLLBAR-HIGHLIGHT-COLOR: #e5e5e5;");
		    writer.WriteLine("  SCROLLBAR-TRACK-COLOR: #85888c;");
		    writer.WriteLine("  SCROLLBAR-BASE-COLOR: #383838;");
		    writer.WriteLine("  background-color: #383838;");
		    writer.WriteLine("  font-familiy: Arial;");
		    writer.WriteLine("  font-size: 9pt;");
            writer.WriteLine("  color: #FFFFFF;");
		    writer.WriteLine("  text-decoration: None;");
	        writer.WriteLine("}");
            writer.WriteLine(".texto { ");
            writer.WriteLine("	font-family: Arial;");
            writer.WriteLine("	font-size: 9pt; ");
            writer.WriteLine("	color: #FFFFFF; ");
            writer.WriteLine("	text-decoration: none; ");
            writer.WriteLine("	font-weight: normal; ");
            writer.WriteLine("}");
            writer.WriteLine(".error { ");
            writer.WriteLine("	font-family: Arial; ");
            writer.WriteLine("	font-size: 9pt; ");
            writer.WriteLine("	color: FF7777; ");
            writer.WriteLine("	text-decoration: none; ");
            writer.WriteLine("	font-weight: normal; ");
            writer.WriteLine("}");
            writer.WriteLine("H1 { ");
            writer.WriteLine("	font-family: Arial; ");
            writer.WriteLine("	font-size: 11pt; ");
            writer.WriteLine("	color: #FFFFFF; ");
            writer.WriteLine("	text-decoration: none; ");
            writer.WriteLine("	font-weight: bold; ");
            writer.WriteLine("}");
            writer.WriteLine("H2 { ");
            writer.WriteLine("	font-family: Arial; ");
            writer.WriteLine("	font-size: 9pt; ");
            writer.WriteLine("	color: #FFFFFF; ");
            writer.WriteLine("	text-decoration: none; ");
            writer.WriteLine("	font-weight: bold; ");
            writer.WriteLine("}");
            writer.WriteLine("p {");
            writer.WriteLine("margin-left: 15px;");
            writer.WriteLine("}");
            writer.WriteLine("</STYLE>");
            
        }

        /// <summary>
        /// Short form for looking up a localized string by key with no format arguments.
        /// </summary>
        private string Translate(string str)
        {
            return Framework.FxFramework.Framework.Translator.GetLocalizedString(str);
        }

        /// <summary>
        /// Writes the general-data paragraph (stop notice, name, description, times, schedule,
        /// tasks, diagnostic settings, unit counts) and returns the patrol's selected tasks in
        /// collection order; CreateReport uses that list for section order and OrganizeMessages
        /// uses it to spread messages meant for all tasks.
        /// </summary>
        private List<SpvTask> AddGeneralData(StreamWriter writer, SpvPatrol patrol, List<SpvPatrolString> traces, bool forceByUser)
        {
            #region varlables y datos generales
            // The stop-by-user notice goes first and uses the error class so it stands out above
            // the general data.
            if ( forceByUser )
                writer.WriteLine("<p class=\"error\">" + Framework.FxFramework.Framework.Translator.GetLocalizedString("!strPatrolExecutionEndsByUser", patrol.Name) + "<br></p>");

            writer.WriteLine("<p class=\"texto\">");
            writer.WriteLine(Translate("!strMessagePatrolReportName") + patrol.Name + "<br>");
            writer.WriteLine(Translate("!strMessagePatrolReportDescription") + patrol.Description + "<br>");
            writer.WriteLine(Translate("!strMessagePatrolReportStartTime") + this.patrolEvent.DateAndTime + "<br>");
            writer.WriteLine(Translate("!strMessagePatrolReportEndTime") + this.patrolEvent.EndDateTime + "<br>");

            #region datos de la programacion
            // Only one of two lines is written here, saying whether verbose detail is included or
            // hidden; the actual verbose content appears later in the unit list and the task
            // messages.
            if (patrol.VerboseReport)
            {
                writer.WriteLine(Translate("!strPropertySpvPatrolVerboseReportLabel") + "<br>");
            }
            else
            {
                writer.WriteLine(Translate("!strMessagePatrolReportHideVerboseInfo") + "<br>");
            }

            writer.WriteLine(Translate("!strSectionTimeTable") + ": <br>");
            writer.WriteLine(tabStr + "- " + Translate("!strPropertySpvScheduleBeginingTimeIntervalLabel") + ": " + patrol.Schedule.BeginingTimeInterval + "<br>");
            writer.WriteLine(tabStr + "- " + Translate("!strPropertySpvScheduleEndingTimeIntervalLabel") + ": " + patrol.Schedule.EndingTimeInterval + "<br>");

            // Enum metadata supplies the display label key for the schedule frequency, which is
            // then translated rather than printing the raw enum name.
            FxEnumInfo enumInfo = Framework.FxFramework.Framework.Reflector.GetEnumInfo(typeof(SpvSchedule.SpvScheduleFrequency));
            writer.WriteLine(tabStr + "- " + Translate("!strPropertySpvScheduleFrequencyLabel") + ": " + Translate(enumInfo.GetValueLabel(patrol.Schedule.Frequency)) + "<br>");
            #endregion

            #region datos de las tareas
            writer.WriteLine(Translate("!strSectionSpvPatrolTasks") + ": <br>");
            FxCollection patrolTasks = patrol.SelectedTasks;
            // GetObjects loads the collection's items; Objects is read right after, so this call
            // must stay before the loop.
            patrolTasks.GetObjects();
            enumInfo = Framework.FxFramework.Framework.Reflector.GetEnumInfo(typeof(SpvTaskType));
            List<SpvTask> curTasks = new List<SpvTask>();
            bool isDiagnosticIncluded = false;
            // Each task is listed by name and also copied into curTasks; one Diagnostic task
            // anywhere in the list is enough to print the diagnostic sampling settings below.
            foreach (SpvTask task in patrolTasks.Objects)
            {
                writer.WriteLine(tabStr + "- " + task.Name + "<br>");
                curTasks.Add(task);
                if (task.TaskType == SpvTaskType.Diagnostic) isDiagnosticIncluded = true;
            }
            if (isDiagnosticIncluded)
            {
                writer.WriteLine(Translate("!strMessagePatrolReportDiagnosticTaskExtraInfo") + "<br>");

                writer.WriteLine(tabStr + "- " + Translate("!strPropertySpvPatrolFirstSampleRecordedImageHourLabel") + ": " + patrol.FirstSampleRecordedImageHour + "<br>");
                writer.WriteLine(tabStr + "- " + Translate("!strPropertySpvPatrolSecondSampleRecordedImageHourLabel") + ": " + patrol.SecondSampleRecordedImageHour + "<br>");
                writer.WriteLine(tabStr + "- " + Translate("!strPropertySpvPatrolMinimumVideoDaysNumberLabel") + ": " + patrol.MinimumVideoDaysNumber + "<br>");
                writer.WriteLine(tabStr + "- " + Translate("!strPropertySpvPatrolMaximumNoVideoHoursNumberLabel") + ": " + patrol.MaximumNoVideoHoursNumber + "<br>");
            }
            #endregion

            #region datos de unidades que se incluyen
            writer.WriteLine(Translate("!strPropertySpvPatrolUnitsSelectionLabel") + ": <br>");

            // A unit counts as bad when at least one Error or Warning trace names it; Info and
            // Verbose traces never add to this list.
            List<FxReference> badUnits = new List<FxReference>(); // creamos lista para acumular unidades erroneas o de baja prioridad 
            if (traces != null && traces.Count > 0)
            {
                foreach (SpvPatrolString patrolTrace in traces)
                {
                    if (patrolTrace.TraceType == TraceLevel.Error || patrolTrace.TraceType == TraceLevel.Warning)
                    {
                        // List.Contains keeps each unit once. For example, two errors for unit A
                        // and one warning for unit B give a bad-unit count of 2, assuming the
                        // reference type compares equal for the same unit. Traces with no unit are
                        // skipped.
                        if (patrolTrace.TraceUnit != null && !badUnits.Contains(patrolTrace.TraceUnit))
                            badUnits.Add(patrolTrace.TraceUnit);
                    }
                }
            }
            
            // contamos el número de unidades y el número de unidades erroneas
            if (patrol.ApplyToAllUnits)
            {
                // With all units applied, the total is the number of single units in the whole
                // session, not a selection, and no unit names are listed even in verbose mode.
                writer.WriteLine(tabStr + "- " + Translate("!strMessageAllListSelected") + "<br>");
                int objNumInSession = Framework.FxFramework.Framework.FrameworkSession.GetObjectsNumber(new FxFilter(typeof(SpvSingleUnit)));
                writer.WriteLine(tabStr + "- " + Framework.FxFramework.Framework.Translator.GetLocalizedString("!strMessageNumberOfUnits", objNumInSession) + "<br>");
                writer.WriteLine(tabStr + "- " + Framework.FxFramework.Framework.Translator.GetLocalizedString("!strMessageNumberOfBadUnits", badUnits.Count) + "<br>");
            }
            else
            {
                FxCollection unitCollection = patrol.SelectedUnits;
                unitCollection.GetObjects();

                // Here the total comes from the patrol's own selected units, with 0 written when
                // the loaded collection has no object list.
                writer.WriteLine(tabStr + "- " + Framework.FxFramework.Framework.Translator.GetLocalizedString("!strMessageNumberOfUnits", unitCollection.Objects != null ? unitCollection.Objects.Count : 0) + "<br>");
                writer.WriteLine(tabStr + "- " + Framework.FxFramework.Framework.Translator.GetLocalizedString("!strMessageNumberOfBadUnits", badUnits.Count) + "<br>");

                if (patrol.VerboseReport)
                {
                    // Builds a comma-separated list of names. Entries whose unit reference or
                    // database object is null are skipped, so they add no name and no stray
                    // separator.
                    string unitNames = "";
                    foreach (SpvPatrolUnit unit in unitCollection.Objects)
                    {
                        if (unit.Unit != null)
                        {
                            FxDBObject dbObject = unit.Unit.GetDBObject();
                            if (dbObject != null)
                            {
                                if (!string.IsNullOrEmpty(unitNames)) unitNames += ", ";
                                unitNames += dbObject.Name;
                            }
                        }
                    }
                    writer.WriteLine(tabStr + "- " + unitNames + "<br>");
                }
            }
            #endregion

            // Closes the general paragraph; the horizontal rule separates it from the per-task
            // sections written next.
            writer.WriteLine("</p>");
            writer.WriteLine("<hr>");

            return curTasks;
        #endregion
        }

        /// <summary>
        /// Groups trace texts into ready-to-write HTML fragments keyed by task type. Error and
        /// Warning texts are wrapped in the error class, Info texts in the texto class. Verbose
        /// traces are added only when isVerbose is true. Traces of type All are copied into the
        /// list of every current task's type. Tasks sharing a type share one list, so an All
        /// message reaches that list once per such task.
        /// </summary>
        private Dictionary<SpvTaskType, List<string>> OrganizeMessages(bool isVerbose, List<SpvTask> curTasks, List<SpvPatrolString> traces)
        {
            Dictionary<SpvTaskType, List<string>> taskMessages = new Dictionary<SpvTaskType, List<string>>();
            // Folder of patrol report files; an Info video-download message containing this path
            // gets its path turned into a link.
            string folderReport = FxFile.GetPathName(FxFileType.PatrolReports);
            if (traces != null && traces.Count > 0)
            {
                // organizamos los mensajes por tipo de trace
                foreach (SpvPatrolString patrolTrace in traces)
                {
                    if (patrolTrace.TraceType == TraceLevel.Error || patrolTrace.TraceType == TraceLevel.Warning || patrolTrace.TraceType == TraceLevel.Info)
                    {
                        // A specific task type gets a list even when no current task has that
                        // type; such a list is never printed, because CreateReport only walks
                        // curTasks.
                        if (!taskMessages.ContainsKey(patrolTrace.TaskType) && patrolTrace.TaskType != SpvTaskType.All)
                            taskMessages.Add(patrolTrace.TaskType, new List<string>());

                        if (patrolTrace.TaskType == SpvTaskType.All) // si es para todos los modulos de las tareas
                        {
                            foreach (SpvTask task in curTasks) // montamos el mensaje en todas las tareas
                            {
                                if (!taskMessages.ContainsKey(task.TaskType))
                                    taskMessages.Add(task.TaskType, new List<string>());

                                if (patrolTrace.TraceType == TraceLevel.Info)
                                {
                                    // Marker messages stay untagged so CreateReport can still find
                                    // the key and replace the whole message with a table.
                                    if (patrolTrace.TraceString.Contains(PaintDiagnosticTableKey)) // si el mensaje es para pintar la tabla de diagnosis, lo copiamos original sin tags
                                        taskMessages[task.TaskType].Add(patrolTrace.TraceString);
                                    else
                                        taskMessages[task.TaskType].Add("<p class=\"texto\">- " + patrolTrace.TraceString + "</p>");
                                }
                                else
                                    taskMessages[task.TaskType].Add("<p class=\"error\">- " + patrolTrace.TraceString + "</p>");
                            }
                        }
                        else // si no
                        {
                            if (patrolTrace.TraceType == TraceLevel.Info)
                            {
                                string msg = patrolTrace.TraceString;
                                // Turns the absolute path at the end of the message into a
                                // relative link. For example, the tail folderReport +
                                // "\Events\5\a.avi" is cut to "Events\5\a.avi" and combined into
                                // "..\Events\5\a.avi". Everything before folderReport is kept and
                                // the path is replaced by an anchor with the localized show-video
                                // text.
                                if (patrolTrace.TaskType == SpvTaskType.VideoDownloading && patrolTrace.TraceString.Contains(folderReport))
                                {
                                    try
                                    {
                                        int index = patrolTrace.TraceString.IndexOf(folderReport);
                                        // sacamos la ruta final
                                        string path = patrolTrace.TraceString.Substring(index, patrolTrace.TraceString.Length - index);
                                        // When "Events" is missing, IndexOf returns -1 and the
                                        // next Substring throws; the catch below logs it and msg
                                        // keeps the unchanged trace text.
                                        index = path.IndexOf("Events");
                                        path = path.Substring(index, path.Length - index);
                                        // la añadimos a ..
                                        path = Path.Combine("..", path);
                                        // ponemos el enlace
                                        index = patrolTrace.TraceString.IndexOf(folderReport);
                                        msg = patrolTrace.TraceString.Substring(0, index) + "<a href=\"" + path + "\">  " + Translate("!strMessagePatrolReportShowVideo") + "</a>";
                                    }
                                    catch (Exception ex)
                                    {
                                        Trace.WriteLine("ERROR TRYING TO ADD LINK TO REPORT: " + ex.Message + ". Path = " + folderReport);
                                    }

                                }

                                // The marker check runs on the original text, so a marked message
                                // is kept raw whether or not a link was built above.
                                if (patrolTrace.TraceString.Contains(PaintDiagnosticTableKey)) // si el mensaje es para pintar la tabla de diagnosis, lo copiamos original sin tags
                                    taskMessages[patrolTrace.TaskType].Add(patrolTrace.TraceString);
                                else
                                    taskMessages[patrolTrace.TaskType].Add("<p class=\"texto\">- " + msg + "</p>");
                            }
                            else
                                taskMessages[patrolTrace.TaskType].Add("<p class=\"error\">- " + patrolTrace.TraceString + "</p>");
                        }

                    }
                    // Verbose traces are handled separately from the block above, so a trace is
                    // never added by both. They follow the same spreading rule for All, always
                    // with the texto class.
                    if (isVerbose && patrolTrace.TraceType != TraceLevel.Off && patrolTrace.TraceType == TraceLevel.Verbose)
                    {
                        if (!taskMessages.ContainsKey(patrolTrace.TaskType) && patrolTrace.TaskType != SpvTaskType.All)
                            taskMessages.Add(patrolTrace.TaskType, new List<string>());

                        if (patrolTrace.TaskType == SpvTaskType.All)
                        {
                            foreach (SpvTask task in curTasks)
                            {
                                if (!taskMessages.ContainsKey(task.TaskType))
                                    taskMessages.Add(task.TaskType, new List<string>());

                                taskMessages[task.TaskType].Add("<p class=\"texto\">- " + patrolTrace.TraceString + "</p>");
                            }
                        }
                        else
                            taskMessages[patrolTrace.TaskType].Add("<p class=\"texto\">- " + patrolTrace.TraceString + "</p>");
                    }
                }
            }

            // In non-verbose mode, one explanatory line is appended to the Monitoring list if any
            // current task is a Monitoring task; the break keeps it to a single line even with
            // several Monitoring tasks.
            if (!isVerbose)
            {
                // buscamos si hay una tarea de monitoring y le añadimos su mensaje informativo
                foreach (SpvTask task in curTasks)
                {
                    if (task.TaskType == SpvTaskType.Monitoring)
                    {
                        if (!taskMessages.ContainsKey(SpvTaskType.Monitoring))
                            taskMessages.Add(SpvTaskType.Monitoring, new List<string>());

                        taskMessages[SpvTaskType.Monitoring].Add("<p class=\"texto\">" + Translate("!strMessagePatrolReportMonitoringTaskMessage") + "</p>");
                        break;
                    }
                }
            }

            return taskMessages;
        }
        /// <summary>
        /// Public entry point. The delegate and callback are created once and then reused. When
        /// IsFxThread is true, this same method is re-run through the delegate's BeginInvoke on a
        /// pool thread and the current call returns at once. The file writing and mailing happen
        /// only in a call made where IsFxThread is false.
        /// </summary>
        public void CreateReport(List<SpvPatrolString> traces, bool forceByUser)
        {
            if (createReportDelegate == null)
                createReportDelegate = new CreateReportDelegate(this.CreateReport);

            if (createReportCallback == null)
                createReportCallback = new AsyncCallback(this.CreateReportCallback);

            if (Framework.FxFramework.Framework.IsFxThread)
                this.createReportDelegate.BeginInvoke(traces, forceByUser, this.createReportCallback, null);
            else
            {
                // The patrol is resolved from the event's reference; both the report body and the
                // mail settings below read it.
                SpvPatrol patrol = this.patrolEvent.Patrol.GetObject() as SpvPatrol; // Get patrol
                List<SpvTask> curTasks = null;

                // Opening the StreamWriter on the file name overwrites any earlier report at that
                // path. The using block closes the file before the mail step reads it again.
                using (StreamWriter writer = new StreamWriter(this.patrolEvent.ReportFile.FileName))
                {
                    writer.WriteLine("<HTML lang=\"es\">");
                    
                    writer.WriteLine("<HEAD>");
                    writer.WriteLine("<TITLE>Patrol report number " + patrolEvent.Id + "</TITLE>");
                    writer.WriteLine("<meta http-equiv=\"Content-Style-Type\" content=\"text/css\" />");
                    writer.WriteLine("<meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\" />");
                    this.InsertStyle(writer);
                    writer.WriteLine("</HEAD>");
                    
                    writer.WriteLine("<BODY>");
                    writer.WriteLine("<H1>" + Translate("!strSectionGeneralData") + "</H1>");
                    // General data must be written before the messages are organized, because it
                    // returns the task list that OrganizeMessages needs to spread messages meant
                    // for all tasks.
                    curTasks = AddGeneralData(writer, patrol, traces, forceByUser); // añadimos datos generales y tareas que se han realizado

                    Dictionary<SpvTaskType, List<string>> taskMessages = OrganizeMessages(patrol.VerboseReport, curTasks, traces);

                    // One section per task in collection order, each with a heading, a description
                    // and a horizontal rule. The messages subheading appears only when that task's
                    // type has at least one message.
                    foreach (SpvTask task in curTasks)
                    {
                        writer.WriteLine("<H1>" + Translate("!strPropertySpvPatrolTaskTaskLabel") + ": " + task.Name + "</H1>");
                        writer.WriteLine("<p class=\"texto\">" + Translate("!strPropertyFxDBObjectNameAndDescriptionDescriptionLabel") + ": " + task.Description + "</p>");
                        if (taskMessages.ContainsKey(task.TaskType) && taskMessages[task.TaskType].Count > 0)
                        {
                            writer.WriteLine("<H2>" + Translate("!strMessagePatrolReportTaskMessages") + "</H2>");
                            foreach (string msg in taskMessages[task.TaskType])
                            {
                                // A marker message is not written as text; it is replaced by the
                                // diagnostic table for the unit it names.
                                if (msg.Contains(PaintDiagnosticTableKey))
                                {
                                    #region creamos la tabla de diagnósis y guardamos sus imágenes
                                    // Camera images for the table are stored in the report file's
                                    // own folder, which is created here if it does not exist yet.
                                    string tableFolder = FxFile.GetFolderName(this.patrolEvent.ReportFile.FileName);
                                    if (!Directory.Exists(tableFolder)) Directory.CreateDirectory(tableFolder); // si no existe, creamos el directorio donde irá la tabla
                                    try
                                    {
                                        // get unit id from msg
                                        string[] msgParts = msg.Split(' ');
                                        // The unit id is the last space-separated word of the
                                        // message. For example, a message ending in " 42" paints
                                        // the table for single unit 42. A non-numeric ending
                                        // throws, is logged, and the loop goes on with the next
                                        // message.
                                        int unitId = Convert.ToInt32(msgParts[msgParts.Length - 1]);
                                        PaintDiagnosticTable(writer, tableFolder, new FxReference(typeof(SpvSingleUnit), unitId));
                                    }
                                    catch (Exception ex)
                                    {
                                        Trace.WriteLine("Error trying to paint diagnostic table info: " + ex.Message);
                                    }
                                    #endregion   
                                }
                                else
                                    writer.WriteLine(msg);
                            }
                        }
                        writer.WriteLine("<hr>");
                    }
                    writer.WriteLine("</BODY>");
                    writer.WriteLine("</HTML>");
                }

                #region send mail if it's necessary
                if (patrol.SendPatrolMail)
                {
                    try
                    {
                        string attachementFileName = this.patrolEvent.ReportFile.FileName;

                        // if there's a link, create a new html without it
                        bool noLink = false;
                        // Video-download and diagnostic tasks are the ones that add links or
                        // images to the report, so any one of them causes a stripped copy to be
                        // mailed instead of the original.
                        foreach(SpvTask t in curTasks)
                            noLink |= t.TaskType == SpvTaskType.VideoDownloading || t.TaskType == SpvTaskType.Diagnostic;

                        if (noLink)
                            attachementFileName = CreateNoLinkHTML(attachementFileName);

                        // get the smtp configuration
                        SpvSMTPConfiguration smtpConfig = null;
                        // Only the first stored SMTP configuration is used; with none stored, no
                        // mail is sent and nothing is reported.
                        FxCollection coll = new FxCollection(typeof(SpvSMTPConfiguration));
                        coll.GetObjects();
                        if (coll.HaveObjects()) smtpConfig = coll.Objects[0] as SpvSMTPConfiguration;

                        if (smtpConfig != null)
                        {
                            FxMail mail = new FxMail();
                            mail.AttachmentFiles.Add(attachementFileName);
                            mail.SMTPServer = smtpConfig.SMTPServer;
                            // A port of zero or less in the configuration falls back to 587.
                            if (smtpConfig.SMTPServerPort > 0)
                                mail.SMTPServerPort = smtpConfig.SMTPServerPort;
                            else
                                mail.SMTPServerPort = 587;
                            mail.MailFrom = smtpConfig.MailFrom;
                            mail.MailTo = smtpConfig.MailTo;
                            mail.Subject = Framework.FxFramework.Framework.Translator.GetLocalizedString("!strPatrolReportSubjectMessage", patrol.Name);
                            mail.Body = Framework.FxFramework.Framework.Translator.GetLocalizedString("!strPatrolReportBodyMessage", patrol.Name);
                            mail.User = smtpConfig.User;
                            mail.Password = smtpConfig.Password;
                            mail.EnableSSLEncrypt = smtpConfig.EnableSSLEncrypt;
                            // Sending is started asynchronously, and any exception raised while
                            // preparing the mail is swallowed, so a mail problem never affects the
                            // report already written.
                            mail.SendMailAsync();
                        }
                    }
                    catch
                    {
                    }
                }
                #endregion
            }
        }
        /// <summary>
        /// Completion callback for the background run: EndInvoke finishes the asynchronous call,
        /// and any exception CreateReport threw there is discarded.
        /// </summary>
        private void CreateReportCallback(IAsyncResult result)
        {
            if (result != null)
            {
                try
                {
                    this.createReportDelegate.EndInvoke(result);
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// Writes a copy of the report, named with a "C" prefixed to the original file name in the
        /// same folder, and returns the copy's path. The copy is read line by line from the event's
        /// report file. On each line, the first anchor from "&lt;a href" through "&lt;/a&gt;" is
        /// removed. On lines with no anchor, every &lt;img&gt;...&lt;/img&gt; span is replaced by
        /// "-".
        /// </summary>
        private string CreateNoLinkHTML(string fileName)
        {
            string html = Path.Combine(Path.GetDirectoryName(fileName), Path.GetFileName(fileName).Insert(0, "C"));
            using (StreamWriter writer = new StreamWriter(html))
            {
                using (StreamReader reader = new StreamReader(this.patrolEvent.ReportFile.FileName))
                {
                    while (!reader.EndOfStream)
                    {
                        string str = reader.ReadLine();

                        string startLink = "<a href";
                        string endLink = "</a>";
                        string startImg = "<img";
                        string endImg = "</img>";

                        // The anchor case wins: a line holding both a link and an image loses only
                        // its first link and keeps its images.
                        if (str.Contains(startLink) && str.Contains(endLink)) // si el mensaje tiene link lo limpiamos
                        {
                            int startIndex = str.IndexOf(startLink);
                            int endIndex = str.IndexOf(endLink);
                            str = str.Remove(startIndex, endIndex - startIndex + endLink.Length);
                        }
                        else if (str.Contains(startImg) && str.Contains(endImg)) // si el mensaje tiene una imágen lo cambiamos por un guión
                        {
                            // Loops until no image pair remains. For example, "x <img src=a></img>
                            // y <img src=b></img>" becomes "x - y -".
                            while (str.Contains(startImg) && str.Contains(endImg))
                            {
                                int startIndex = str.IndexOf(startImg);
                                int endIndex = str.IndexOf(endImg);
                                str = str.Remove(startIndex, endIndex - startIndex + endImg.Length);
                                str = str.Insert(startIndex, "-");
                            }
                        }

                        writer.WriteLine(str);
                    }
                }
            }

            return html;
        }

        #region create diagnostic table functions
        /// <summary>
        /// Writes the unit name and a table with a header row and one row per camera; the rows come
        /// from each camera's own HTML builder. If the unit cannot be loaded, nothing is written.
        /// If it has no cameras, only the name heading is written.
        /// </summary>
        private void PaintDiagnosticTable(StreamWriter writer, string imgFolder, FxReference unit)
        {
            SpvSingleUnit su = unit.GetFullObject() as SpvSingleUnit;

            if (su != null)
            {
                // Cameras are fully loaded first, since HaveObjects and the row builder below both
                // read the loaded list.
                su.Cameras.GetFullObjects();
                
                writer.WriteLine("<H2>" + su.Name + ":</H2>");

                if (su.Cameras.HaveObjects())
                {
                    writer.WriteLine("<table border=\"5\" cellspacing=\"1\" class=\"texto\">");

                    #region cabecera
                    writer.WriteLine("<tr>");
                    writer.WriteLine("  <td>" + Translate("!strClassSpvCameraObjectName") + "</td>");
                    writer.WriteLine("  <td>" + Translate("!strLabelCameraIsRecording") + "</td>");
                    writer.WriteLine("  <td>" + Translate("!strLabelReferenceImage") + "</td>");
                    writer.WriteLine("  <td>" + Translate("!strLabelRecordImage1") + "</td>");
                    writer.WriteLine("  <td>" + Translate("!strLabelRecordImage1") + "</td>");
                    writer.WriteLine("  <td>" + Translate("!strLabelRecordImage2") + "</td>");
                    writer.WriteLine("  <td>" + Translate("!strLabelRecordImage2") + "</td>");
                    writer.WriteLine("  <td>" + Translate("!strLabelDaysWithVideo") + "</td>");
                    writer.WriteLine("  <td>" + Translate("!strLabelHoursWithoutRecording") + "</td>");
                    writer.WriteLine("</tr>");
                    #endregion

                    // Filled by the cameras' row builder as source path to target path; the copies
                    // run only after all rows are written.
                    Dictionary<string, string> imagesToPaint = new Dictionary<string, string>();
                    foreach (SpvCamera camera in su.Cameras.Objects)
                        writer.WriteLine(camera.GetDiagnosticRowHtml(imgFolder, ref imagesToPaint));

                    try
                    {
                        // Each image is copied to its target, overwriting any existing file. The
                        // first failure stops the remaining copies silently, while the table text
                        // is still completed.
                        foreach (string image in imagesToPaint.Keys)
                            File.Copy(image, imagesToPaint[image], true); // pintamos las imagenes
                    }
                    catch { }

                    writer.WriteLine("</table>");
                }

            }
        }
        #endregion

        #endregion

        #endregion

        #region private delegates
        /// <summary>
        /// Signature matches CreateReport so that BeginInvoke can carry the same two arguments to
        /// the background run.
        /// </summary>
        private delegate void CreateReportDelegate(List<SpvPatrolString> traces, bool forceByUser);
        #endregion
    }
}
