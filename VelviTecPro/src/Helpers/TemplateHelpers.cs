/*
 * Starting from one template, the code gathers every template, data source and program it refers
 * to, and it loads and saves these objects as files whose text goes through QTPFileOps and
 * XmlSerializer. GetTemplateInfo records a template, refreshes and collects its data sources, and
 * then follows "TEMPLATE;..." and "PROGRAM;..." macro parameters found in data sources, in
 * controls (through GetAllSubTemplates) and in the template's own macros. AddTemplate and
 * AddProgram load only what has not been collected yet. One TemplateInfo is passed through the
 * whole recursion, and its lists are what stop repeat visits and cycles. GetAllTemplateFileNames
 * makes a separate walk that gathers only template file names. Paths beginning with \Templates or
 * \Programs are mapped onto folders taken from settings.
 */
using RalteVia;
using RalteVia.DataSources;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Xml;
using System.Xml.Serialization;

namespace VelviTecPro.Helpers
{
    /// <summary>
    /// Accumulator shared by one GetTemplateInfo walk. The constructor creates all three lists, so
    /// the helpers can call Add and Any without null checks.
    /// </summary>
    public class TemplateInfo
    {
            public TemplateInfo()
            {
                 Programs = new List<QTPProgram>();
                 Datasources = new List<GenericDataSource>();
                 Templates = new List<string>();
            }
            /// <summary>
            /// Holds the FileName of each template already visited. For loaded templates this is
            /// the path after ConvertTemplateFolder, and AddTemplate compares against it in that
            /// form.
            /// </summary>
            public List<string> Templates { get; set; }
            public List<QTPProgram> Programs { get; set; }
            public List<GenericDataSource> Datasources { get; set; }
    }

    public static class TemplateHelpers
    {
        /// <summary>
        /// A null results starts a new accumulator, and a null template (a file that failed to
        /// load) returns results unchanged. Recursion happens through AddTemplate and
        /// GetAllSubTemplates, which call back into this method with the same results.
        /// </summary>
        public static TemplateInfo GetTemplateInfo(QTPTemplate template,TemplateInfo results)
        {
            if (results == null)
                results = new TemplateInfo();
            
            if(template == null)
                return results;

            //check if its already been handled
            if (results.Templates.Any(t=>t==template.FileName))
                return results;

            // The name is recorded before any reference is followed, so a cycle such as A
            // referring to B and B referring back to A stops when A is reached a second time.
            results.Templates.Add(template.FileName);

            // Overwrites each data source entry's settings with those read from its own file, so
            // the entries added to results carry the on-disk settings.
            RefreshDataSources(template);
            //find all Datasources in the template
            var subDatasources = template.GenericDataSources.Where(gds => !results.Datasources.Any(ds => ConvertProgramFolder(ds.FileName) == ConvertProgramFolder(gds.FileName)));

            // The Where query is lazy, so each entry is tested against results.Datasources as it
            // stands when the loop reaches it. If two entries in one template name the same file,
            // only the first is added. Names are compared after ConvertProgramFolder, so
            // "\Programs\a.ds" matches the settings folder path ending in "\a.ds".
            foreach (var datasource in subDatasources)
            {
                // Adding before scanning the macros means a template reached through this data
                // source sees the entry as already collected.
                results.Datasources.Add(datasource);
                //search those datasources for templates and programs
                foreach (var templateInDatasource in TemplateHelpers.GetMacroParameterByType(new List<string> { }, datasource.MacroDefs, "TEMPLATE"))
                {
                    // Descends depth-first into the referenced template, adding to the same
                    // results before the next data source is handled.
                    TemplateHelpers.AddTemplate(results, templateInDatasource);
                }

                foreach (var programInDatasource in TemplateHelpers.GetMacroParameterByType(new List<string>(), datasource.MacroDefs, "PROGRAM"))
                {
                    TemplateHelpers.AddProgram(results, programInDatasource);
                }
            }

            // Controls are scanned after the data sources, so templates found there are collected
            // after the ones those sources point to.
            if (template.QTPControls != null)
            {
                TemplateHelpers.GetAllSubTemplates(results, template.QTPControls);
            }

            // The template's own macros are scanned last.
            foreach (var t in TemplateHelpers.GetMacroParameterByType(new System.Collections.Generic.List<string> { }, template.QTPMacroDefs, "TEMPLATE"))
            {
                TemplateHelpers.AddTemplate(results, t);
            }

            foreach (var t in TemplateHelpers.GetMacroParameterByType(new System.Collections.Generic.List<string>(), template.QTPMacroDefs, "PROGRAM"))
            {
                TemplateHelpers.AddProgram(results, t);
            }

            return results;
        }
        /// <summary>
        /// The name is converted first because Templates holds converted names. For example,
        /// "\Templates\x.qtt" is checked as TemplatesFolder + "\x.qtt". If loading fails,
        /// GetTemplateInfo gets null and records nothing, so a missing file is tried again, with
        /// its message shown again, each time it is referenced.
        /// </summary>
        public static TemplateInfo AddTemplate(TemplateInfo results,string templateFile)
        {
            if(!results.Templates.Any(t=>t==ConvertTemplateFolder(templateFile)))
            {
                var template = QTPTemplateFromFileName(templateFile);

                return GetTemplateInfo(template, results);
            }
                        
            return results;
        }
        /// <summary>
        /// Programs are matched on ProgramFilePath, which is set to the name as written in the
        /// macro. "\Programs\p.prg" and the full settings path to the same file therefore count as
        /// two programs. The file itself is read from the converted path.
        /// </summary>
        public static TemplateInfo AddProgram(TemplateInfo results, string programFile)
        {
            if (!results.Programs.Any(t => t.ProgramFilePath == programFile))
            {
                var program = OpenQTPProgram(ConvertProgramFolder(programFile));
                // OpenQTPProgram returns an empty QTPProgram rather than null for a missing file,
                // so this assignment works and the empty program is still added.
                program.ProgramFilePath = programFile;
                results.Programs.Add(program);
            }

            return results;
        }
        /// <summary>
        /// Walks the control tree depth-first, recursing into QTChildren. Templates go straight to
        /// GetTemplateInfo instead of AddTemplate, so a template that is already collected is still
        /// loaded from disk before GetTemplateInfo finds its name and returns.
        /// </summary>
        public static void GetAllSubTemplates(TemplateInfo results,List<QTPControl> controls)
        {
            foreach (QTPControl qc in controls)
            {
                // Upper-casing makes the type match regardless of case.
                if (qc.Type.ToUpper() == "TEMPLATEVIEWER")
                {
                    GetTemplateInfo(TemplateHelpers.QTPTemplateFromFileName(qc.TemplateViewerSource), results);
                }
                foreach (var t in TemplateHelpers.GetMacroParameterByType(new System.Collections.Generic.List<string> { }, qc.QTPMacroDefs, "TEMPLATE"))
                {
                    GetTemplateInfo(TemplateHelpers.QTPTemplateFromFileName(t), results);
                }

                foreach (var t in TemplateHelpers.GetMacroParameterByType(new System.Collections.Generic.List<string>(), qc.QTPMacroDefs, "PROGRAM"))
                {
                    TemplateHelpers.AddProgram(results, t);
                }

                if (qc.QTChildren != null)
                {
                    TemplateHelpers.GetAllSubTemplates(results,qc.QTChildren);
                }
            }            
        }
        /// <summary>
        /// Each macro action parameter has the form "type;value". For the parameter
        /// "template;\Templates\a.qtt" and macroType "TEMPLATE", the types match without regard to
        /// case and "\Templates\a.qtt" is appended. Results are appended to the list passed in.
        /// With null or empty macroDefs, that list is returned as given, even if it is null.
        /// </summary>
        public static List<string> GetMacroParameterByType(List<string> resultsList, List<QTPMacroDef> macroDefs, string macroType)
        {
                if (macroDefs == null || macroDefs.Count == 0)
                    return resultsList;

                if (resultsList == null)
                    resultsList = new List<string>();
                
                foreach (QTPMacroDef qmd in macroDefs)
                {
                    foreach (QTPMacroAction qma in qmd.Actions)
                    {
                        foreach (string parameter in qma.Parameters)
                        {
                            // "TEMPLATE;a;b" gives three parts, of which only the second is used.
                            // "TEMPLATE" alone gives one part and is skipped.
                            string[] splitParameter = parameter.Split(';');

                            if (splitParameter.Count() >= 2)
                            {
                                if (splitParameter[0].ToUpper() == macroType.ToUpper())
                                {
                                    resultsList.Add(splitParameter[1]);
                                }
                            }
                        }
                    }
                }
    
            return resultsList;
        }

        /// <summary>
        /// Gathers template names only, without data sources or programs, and appends them to the
        /// list passed in, which doubles as the visited set.
        /// </summary>
        public static List<string> GetAllTemplateFileNames(List<string> templateFileNames, string templateFileNameToCheck)
        {
            if (templateFileNames == null)
                templateFileNames = new List<string>();

            var thisTemplate = TemplateHelpers.QTPTemplateFromFileName(templateFileNameToCheck);
            // The name is added before the null check, so a name whose file could not be loaded
            // still appears in the result.
            templateFileNames.Add(templateFileNameToCheck);
            if (thisTemplate == null)
                return templateFileNames;

            if (thisTemplate.QTPMacroDefs != null && thisTemplate.QTPMacroDefs.Count > 0)
            {
                foreach (QTPMacroDef qmd in thisTemplate.QTPMacroDefs)
                {
                    foreach (QTPMacroAction qma in qmd.Actions)
                    {
                        foreach (string parameter in qma.Parameters)
                        {
                            string[] splitParameter = parameter.Split(';');

                            if (splitParameter.Count() >= 2)
                            {
                                if (splitParameter[0].ToUpper() == "TEMPLATE")
                                {
                                    // Macro references are passed through ConvertProgramFolder.
                                    // The recursive call then loads them through
                                    // QTPTemplateFromFileName, which applies
                                    // ConvertTemplateFolder.
                                    string fileToContinue = ConvertProgramFolder(splitParameter[1]);
                                    // IndexOf compares strings exactly and with case, so the same
                                    // file written two ways is visited twice.
                                    if (templateFileNames.IndexOf(fileToContinue) == -1)
                                    {
                                        GetAllTemplateFileNames(templateFileNames, fileToContinue);
                                    }
                                }
                            }

                        }
                    }
                }
            }
            
            // For each top-level control, the children's macros are scanned one level deep, then
            // the viewer source, then the control's own macros. Grandchildren are not reached
            // here, unlike in GetAllSubTemplates.
            if (thisTemplate.QTPControls != null && thisTemplate.QTPControls.Count > 0)
            {
                foreach (QTPControl qtpc in thisTemplate.QTPControls)
                {
                    if (qtpc.QTChildren != null && qtpc.QTChildren.Count > 0)
                    {
                        foreach (QTPControl qtpcc in qtpc.QTChildren)
                        {
                            foreach (QTPMacroDef qmd in qtpcc.QTPMacroDefs)
                            {
                                foreach (QTPMacroAction qma in qmd.Actions)
                                {
                                    foreach (string parameter in qma.Parameters)
                                    {
                                        string[] splitParameter = parameter.Split(';');

                                        if (splitParameter.Count() >= 2)
                                        {
                                            if (splitParameter[0].ToUpper() == "TEMPLATE")
                                            {
                                                string fileToContinue = ConvertProgramFolder(splitParameter[1]);
                                                if (templateFileNames.IndexOf(fileToContinue) == -1)
                                                {
                                                    GetAllTemplateFileNames(templateFileNames, fileToContinue);
                                                }
                                            }
                                        }

                                    }
                                }
                            }
                        }
                    }

                    // The viewer source is checked and stored as written, without folder
                    // conversion.
                    if (qtpc.Type.ToUpper() == "TEMPLATEVIEWER" && !string.IsNullOrEmpty(qtpc.TemplateViewerSource) && templateFileNames.IndexOf(qtpc.TemplateViewerSource) == -1)
                    {
                        GetAllTemplateFileNames(templateFileNames, qtpc.TemplateViewerSource);
                    }

                    foreach (QTPMacroDef qmd in qtpc.QTPMacroDefs)
                    {
                        foreach (QTPMacroAction qma in qmd.Actions)
                        {
                            foreach (string parameter in qma.Parameters)
                            {
                                string[] splitParameter = parameter.Split(';');

                                if (splitParameter.Count() >= 2)
                                {
                                    if (splitParameter[0].ToUpper() == "TEMPLATE")
                                    {
                                        string fileToContinue = ConvertProgramFolder(splitParameter[1]);
                                        if (templateFileNames.IndexOf(fileToContinue) == -1)
                                        {
                                            GetAllTemplateFileNames(templateFileNames, fileToContinue);
                                        }
                                    }
                                }

                            }
                        }
                    }                    
                }
            }

            return templateFileNames;
        }

        /// <summary>
        /// Reads the whole file, passes the text to QTPFileOps.Decrypt and deserializes the result.
        /// Exceptions from decrypting or deserializing are not caught here. A missing file shows a
        /// message box and yields a new empty QTPProgram, so callers never receive null.
        /// </summary>
        public static QTPProgram OpenQTPProgram(string FileName)
        {
            if (File.Exists(FileName))
            {
                QTPProgram ReturnProgram;
                StreamReader Reader = File.OpenText(FileName);
                string FileData = null;

                FileData = Reader.ReadToEnd();
                Reader.Close();
                Reader.Dispose();

                ReturnProgram = (QTPProgram)DeserializeQTPProgram(QTPFileOps.Decrypt(FileData));

                return ReturnProgram;
            }
            else
            {
                System.Windows.MessageBox.Show("Can't find Program : " + FileName);
                return new QTPProgram();
            }
        }


        /// <summary>
        /// Returns null for a null or empty name, or for a name beginning with "=[DataSource.",
        /// which is not treated as a file. Any failure while reading or deserializing shows two
        /// messages and also returns null, so callers such as GetTemplateInfo must accept null.
        /// </summary>
        public static QTPTemplate QTPTemplateFromFileName(string FileName)
        {
            if (FileName == null || FileName == "" || FileName.StartsWith("=[DataSource."))
                return null;

            // Trimming comes before conversion so that a leading space does not hide the
            // \Templates prefix.
            FileName = FileName.Trim();

            FileName = TemplateHelpers.ConvertTemplateFolder(FileName);

            try
            {
                if (System.IO.File.Exists(FileName))
                {
                    QTPTemplate ReturnTemplate;
                    System.IO.StreamReader Reader = System.IO.File.OpenText(FileName);
                    string FileData = null;

                    FileData = Reader.ReadToEnd();
                    Reader.Close();
                    Reader.Dispose();

                    ReturnTemplate = (QTPTemplate)TemplateHelpers.DeserializeQTTemplate(QTPFileOps.Decrypt(FileData));

                    // Data source entries are refreshed here, so every template loaded through
                    // this method comes back with on-disk settings.
                    TemplateHelpers.RefreshDataSources(ReturnTemplate);
                    // Set to the converted path, which is the form recorded in
                    // TemplateInfo.Templates.
                    ReturnTemplate.FileName = FileName;

                    return ReturnTemplate;
                }
                else
                {
                    ShowMessage("Cannot find Template " + FileName);
                    return null;
                }
            }
            catch (Exception ex)
            {
                ShowMessage("Error Opening Template : " + ex.Message.ToString());
                ShowMessage("Template Name : " + FileName);
                return null;
            }
        }


        /// <summary>
        /// The prefix test is case-sensitive. "\Templates\Sub\a.qtt" becomes TemplatesFolder +
        /// "\a.qtt", because Path.GetFileName drops any subfolder. "\templates\a.qtt" is returned
        /// unchanged.
        /// </summary>
        public static string ConvertTemplateFolder(string FolderName)
        {
            if (FolderName.Length >= 10 && FolderName.Substring(0, 10) == "\\Templates")
            {
                string TemplateName = Path.GetFileName(FolderName);
                return Properties.Settings.Default.TemplatesFolder + "\\" + TemplateName;
            }
            else
                return FolderName;
        }

        public static void ShowMessage(string message)
        {
            System.Windows.MessageBox.Show(message);
        }

        /// <summary>
        /// The string is encoded to UTF-8 bytes and read by an XmlSerializer for QTPTemplate. The
        /// result is typed as object and callers cast it.
        /// </summary>
        public static object DeserializeQTTemplate(string pXmlizedString)
        {
            XmlSerializer xs = new XmlSerializer(typeof(QTPTemplate));
            MemoryStream memoryStream = new MemoryStream(StringToUTF8ByteArray(pXmlizedString));
            object o = xs.Deserialize(memoryStream);
            memoryStream.Close();
            memoryStream.Dispose();
            return o;
        }

        public static object DeserializeQTPProgram(string pXmlizedString)
        {
            XmlSerializer xs = new XmlSerializer(typeof(QTPProgram));
            MemoryStream memoryStream = new MemoryStream(StringToUTF8ByteArray(pXmlizedString));
            XmlTextWriter xmlTextWriter = new XmlTextWriter(memoryStream, Encoding.UTF8);
            object o = xs.Deserialize(memoryStream);
            memoryStream.Close();
            memoryStream.Dispose();
            return o;
        }

        /// <summary>
        /// new UTF8Encoding() adds no byte order mark when encoding.
        /// </summary>
        public static byte[] StringToUTF8ByteArray(string pXmlString)
        {
            UTF8Encoding encoding = new UTF8Encoding();
            byte[] byteArray = encoding.GetBytes(pXmlString);
            return byteArray;
        }

        private static string UTF8ByteArrayToString(byte[] characters)
        {

            UTF8Encoding encoding = new UTF8Encoding();
            string constructedString = encoding.GetString(characters);
            return (constructedString);
        }

        /// <summary>
        /// For each entry, the matching file is loaded and the listed fields are copied onto the
        /// existing entry object in place. FileName and MacroDefs are not among them, so those keep
        /// the values embedded in the template. If a file is missing, OpenDataSource shows a
        /// message and the entry is left as it was.
        /// </summary>
        public static void RefreshDataSources(QTPTemplate TemplateToRefresh)
        {
            if (TemplateToRefresh == null)
                return;

            if (TemplateToRefresh.GenericDataSources == null || TemplateToRefresh.GenericDataSources.Count == 0)
                return;

            foreach (RalteVia.DataSources.GenericDataSource GDS in TemplateToRefresh.GenericDataSources)
            {
                RalteVia.DataSources.GenericDataSource DerivedGDS = OpenDataSource(GDS.FileName, TemplateToRefresh);

                if (DerivedGDS == null)
                    continue;

                GDS.Parameter1 = DerivedGDS.Parameter1;
                GDS.Parameter2 = DerivedGDS.Parameter2;
                GDS.Parameter3 = DerivedGDS.Parameter3;
                GDS.Parameter4 = DerivedGDS.Parameter4;
                GDS.Parameter5 = DerivedGDS.Parameter5;
                GDS.Parameter6 = DerivedGDS.Parameter6;

                GDS.Type = DerivedGDS.Type;
                GDS.CSVColumnHeader = DerivedGDS.CSVColumnHeader;
                GDS.CSVColumnType = DerivedGDS.CSVColumnType;

                GDS.AdditionalParameters = DerivedGDS.AdditionalParameters;
                GDS.HasColumnHeaders = DerivedGDS.HasColumnHeaders;
            }
        }
        
        /// <summary>
        /// The path goes through ConvertProgramFolder, and the loaded object's FileName is set to
        /// that converted path. A missing file shows a message and returns null.
        /// </summary>
        public static RalteVia.DataSources.GenericDataSource OpenDataSource(string filename,QTPTemplate template)
        {
            filename = ConvertProgramFolder(filename);
            if (File.Exists(filename))
            {
                RalteVia.DataSources.GenericDataSource ReturnDataSource;
                StreamReader Reader = File.OpenText(filename);
                string FileData = null;

                FileData = Reader.ReadToEnd();
                Reader.Close();
                Reader.Dispose();

                ReturnDataSource = (RalteVia.DataSources.GenericDataSource)DeserializeQTPDataSource(QTPFileOps.Decrypt(FileData));
                ReturnDataSource.FileName = filename;
                return ReturnDataSource;
            }
            else
            {
                ShowMessage("Cannot find File : " + filename);
                return null;
            }
        }

        /// <summary>
        /// Works like ConvertTemplateFolder with the nine-character prefix "\Programs".
        /// "\Programs\x\p.prg" becomes ProgramsFolder + "\p.prg". It is also used for data source
        /// paths and for template names inside GetAllTemplateFileNames.
        /// </summary>
        public static string ConvertProgramFolder(string FolderName)
        {
            if (FolderName.Length >= 9 && FolderName.Substring(0, 9) == "\\Programs")
            {
                string ProgramName = Path.GetFileName(FolderName);
                return Properties.Settings.Default.ProgramsFolder + "\\" + ProgramName;
            }
            else
                return FolderName;
        }

        /// <summary>
        /// Same decoding steps as the template and program loaders, typed for GenericDataSource.
        /// </summary>
        public static object DeserializeQTPDataSource(string pXmlizedString)
        {
            XmlSerializer xs = new XmlSerializer(typeof(RalteVia.DataSources.GenericDataSource));
            MemoryStream memoryStream = new MemoryStream(StringToUTF8ByteArray(pXmlizedString));
            XmlTextWriter xmlTextWriter = new XmlTextWriter(memoryStream, Encoding.UTF8);
            object o = xs.Deserialize(memoryStream);
            memoryStream.Close();
            memoryStream.Dispose();
            return o;
        }

        /// <summary>
        /// A null name, or an object that cannot be serialized, writes nothing. Otherwise any
        /// existing file is overwritten with the encrypted XML followed by a line break.
        /// </summary>
        public static void SaveQTPProgram(string TargetFileName, QTPProgram QTPObject)
        {
            if (TargetFileName == null)
            {
                ShowMessage("You must specify a filename");
                return;
            }
            string XmlizedProgram = SerializeQTPProgram(QTPObject);
            if (XmlizedProgram == null)
                return;
            TextWriter tw = new StreamWriter(TargetFileName);
            tw.WriteLine(QTPFileOps.Encrypt(XmlizedProgram));
            tw.Close();
            tw.Dispose();
        }

        /// <summary>
        /// Same steps as SaveQTPProgram, except that SerializeQTPObject decides which XmlSerializer
        /// type is used from the object's runtime type.
        /// </summary>
        public static void SaveQTPObject(string TargetFileName, object QTPObject)
        {
            if (TargetFileName == null)
            {
                ShowMessage("You must specify a filename");
                return;
            }
            string XmlizedObject = SerializeQTPObject(QTPObject);
            if (XmlizedObject == null)
                return;
            TextWriter tw = new StreamWriter(TargetFileName);
            tw.WriteLine(QTPFileOps.Encrypt(XmlizedObject));
            tw.Close();
            tw.Dispose();
        }

        /// <summary>
        /// Serializes through an XmlTextWriter using Encoding.UTF8, which writes that encoding's
        /// byte order mark first, so the string returned by UTF8ByteArrayToString starts with that
        /// character. Any exception is shown, using the inner exception when there is one, because
        /// XmlSerializer wraps its errors, and null is returned so that the save writes nothing.
        /// </summary>
        public static string SerializeQTPProgram(Object pObject)
        {
            try
            {
                string XmlizedString = null;
                MemoryStream memoryStream = new MemoryStream();

                XmlSerializer xs = new XmlSerializer(typeof(QTPProgram));
                XmlTextWriter xmlTextWriter = new XmlTextWriter(memoryStream, Encoding.UTF8);
                xs.Serialize(xmlTextWriter, pObject);
                // BaseStream is the MemoryStream the writer was built on, so the serialized bytes
                // are read from it.
                memoryStream = (MemoryStream)xmlTextWriter.BaseStream;
                XmlizedString = UTF8ByteArrayToString(memoryStream.ToArray());
                memoryStream.Close();
                memoryStream.Dispose();
                return XmlizedString;

            }
            catch (Exception ex)
            {
                MessageBox.Show((ex.InnerException ?? ex).ToString());
                return null;
            }
        }

        /// <summary>
        /// Uses the same serialize, decode and error-handling path as SerializeQTPProgram, but
        /// chooses the XmlSerializer type from the object's runtime type.
        /// </summary>
        public static string SerializeQTPObject(Object pObject)
        {
            try
            {
                string XmlizedString = null;
                MemoryStream memoryStream = new MemoryStream();
                XmlSerializer xs = null;

                // Only these exact runtime types are accepted, so a subclass of one of them is
                // rejected. Anything else shows a message and returns null, and SaveQTPObject then
                // leaves the file as it was.
                if (pObject.GetType() == typeof(RalteVia.DataSources.GenericDataSource))
                    xs = new XmlSerializer(typeof(RalteVia.DataSources.GenericDataSource));
                else if (pObject.GetType() == typeof(QTPMacroDef))
                    xs = new XmlSerializer(typeof(QTPMacroDef));
                else if (pObject.GetType() == typeof(QTPMacroAction))
                    xs = new XmlSerializer(typeof(QTPMacroAction));
                else if (pObject.GetType() == typeof(List<Filter>))
                    xs = new XmlSerializer(typeof(List<Filter>));
                else
                {
                    ShowMessage("Error Saving");
                    return null;
                }

                XmlTextWriter xmlTextWriter = new XmlTextWriter(memoryStream, Encoding.UTF8);
                xs.Serialize(xmlTextWriter, pObject);
                memoryStream = (MemoryStream)xmlTextWriter.BaseStream;
                XmlizedString = UTF8ByteArrayToString(memoryStream.ToArray());
                memoryStream.Close();
                memoryStream.Dispose();
                return XmlizedString;

            }
            catch (Exception ex)
            {
                MessageBox.Show((ex.InnerException ?? ex).ToString());
                return null;
            }
        }

    }
}
