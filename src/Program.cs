/*
 * Main reads the validator settings from App.config into a ClsMandatoryValidationResponse and
 * hands it, with the java and jar paths, to MandatoryValidation. That method takes the start and
 * end dates from the instance XML, turns them into Unix milliseconds, and packs them with the
 * other settings into JSON. It Base64-encodes that JSON as the single argument of a Java jar run,
 * waits up to a configured timeout and then 20 more seconds, and reads a result JSON whose path is
 * derived from the OIM JSON path. When the result says FAILED, FunPubCreateHtml writes the
 * failures as an HTML table beside the instance file. Exceptions are caught and recorded in
 * isError rather than thrown.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.Linq;
using System.Xml.Linq;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Newtonsoft.Json;
using System.Text;
using System.Runtime.Serialization.Json;

namespace MandatoryValidation
{
    class Program
    {
        static void Main(string[] args)
        {
            try
            {
                // Reading configuration settings from App.Config file using System.Configuration
                string strInputFilePath = ConfigurationManager.AppSettings["InstanceFilePath"]; // Fetching Instance file path from App.Config
                string strCimsId = ConfigurationManager.AppSettings["CimsId"]; // Fetching CIMS ID from App.Config
                string strStartDateAttribute = ConfigurationManager.AppSettings["StartDateAttribute"]; // Fetching Start Date Attribute from App.Config
                string strEndDateAttribute = ConfigurationManager.AppSettings["EndDateAttribute"]; // Fetching End Date Attribute from App.Config
                string strOimJsonPath = ConfigurationManager.AppSettings["OimJsonPath"]; // Fetching OIM JSON path from App.Config
                string strFrequency = ConfigurationManager.AppSettings["FrequencyName"]; // Fetching Frequency Name from App.Config
                string strOutputPath = ConfigurationManager.AppSettings["OutputPath"]; // Fetching Output Path from App.Config
                // int.Parse throws when the key is missing or not an integer; the catch below
                // reports it and validation never runs.
                int nFilingNumber = int.Parse(ConfigurationManager.AppSettings["FillingNumber"]); // Fetching Filling Number from App.Config
                string JavaPath = ConfigurationManager.AppSettings["JavaPath"]; // Fetching Java Path from App.Config
                string ValidatorJarPath = ConfigurationManager.AppSettings["ValidatorJarPath"]; // Fetching Validator Jar Path from App.Config
                string strFormulaFilePath = ConfigurationManager.AppSettings["FormulaFilePath"]; // Fetching Formula File Path from App.Config

                var input = new ClsMandatoryValidationResponse
                {
                    ProPubStrInstFile = strInputFilePath,
                    PropPubStrCimsId = strCimsId,
                    ProPubStrStartDateAttribute = strStartDateAttribute,
                    ProPubStrEndDateAttribute = strEndDateAttribute,
                    ProPubStrOIMjson = strOimJsonPath,
                    ProPubStrFreq = strFrequency,
                    ProPubStrOutputPath = strOutputPath,
                    FillingNo = nFilingNumber,
                    ProPubStrFormulaFilePath = strFormulaFilePath
                };
                // The same instance comes back filled in, but isError is not inspected here, so
                // the completion message prints even after a failed validation.
                MandatoryValidation(input, JavaPath, ValidatorJarPath);

                Console.WriteLine("Validation Completed. Press any key to exit...");
                Console.ReadKey();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex.Message + "\n" + ex.StackTrace);
                Console.WriteLine("Press any key to exit...");
                Console.ReadKey();
            }
        }

        /// <summary>
        /// Fills and returns the same objMain instance: the converted dates, formula path, output
        /// and error file paths, and isError. Errors are logged and swallowed with isError set, so the
        /// caller gets objMain back either way.
        /// </summary>
        public static ClsMandatoryValidationResponse MandatoryValidation(ClsMandatoryValidationResponse objMain, string javapath, string jarPath)
        {
            // This folder is both the Java working directory and the base of the formula path; if
            // the key is missing, Path.Combine throws and the general catch handles it.
            string strFormulaFileLocation = ConfigurationManager.AppSettings["FileMandRepoPath"];
            try
            {
                objMain.isError = false;
                // Main never sets PropPubStrReturnCode, so on that path the prefix of every log
                // line below is empty.
                string strFileName = objMain.PropPubStrReturnCode;

                // A missing or malformed instance file throws here, which lands in the general
                // catch with isError set to true.
                XDocument document = XDocument.Load(objMain.ProPubStrInstFile);
                // To Validate Start and End date attribute is present in ListOfreturns Xml file
                XElement StartDateAttribute = document.Descendants().FirstOrDefault(e => e.Name.LocalName == objMain.ProPubStrStartDateAttribute);
                XElement EndDateAttribute = document.Descendants().FirstOrDefault(e => e.Name.LocalName == objMain.ProPubStrEndDateAttribute);
                if (StartDateAttribute != null)
                {
                    objMain.ProPubStrStartDate = StartDateAttribute.Value;

                }
                else
                {
                    // A missing element is only logged; ProPubStrStartDate keeps its previous
                    // value, which is null when called from Main, so DateTime.Parse below throws
                    // into the general catch.
                    Console.WriteLine(strFileName + " Startdate attribute is not present in ListOfReturns.xml");
                }

                if (EndDateAttribute != null)
                {
                    objMain.ProPubStrEndDate = EndDateAttribute.Value;
                }
                else
                {
                    Console.WriteLine(strFileName + " EndDate attribute is not present in ListOfReturns.xml");
                }

                DateTime dtStart = DateTime.Parse(objMain.ProPubStrStartDate);
                // The parsed value normally has Unspecified kind, and the cast treats it as local
                // time, so the result depends on the machine's time zone: local midnight on a
                // UTC+05:30 machine comes out 19,800,000 ms less than UTC midnight of the same
                // day.
                long nStartUnixTime = ((DateTimeOffset)dtStart).ToUnixTimeMilliseconds();
                objMain.ProPubStrStartDate = nStartUnixTime.ToString();
                DateTime dtEnd = DateTime.Parse(objMain.ProPubStrEndDate);
                long nEndUnixTime = ((DateTimeOffset)dtEnd).ToUnixTimeMilliseconds();
                objMain.ProPubStrEndDate = nEndUnixTime.ToString();

                // With a repository folder "repo" and CIMS id "R1", this yields
                // repo\R1\FORMULA-RULES on Windows.
                objMain.ProPubStrFormulaFilePath = Path.Combine(strFormulaFileLocation, objMain.PropPubStrCimsId.ToString(), "FORMULA-RULES");

                // The property names here become the JSON keys the jar receives, so renaming one
                // changes the key; fillingNumber and uploadId both carry FillingNo.
                var jClsFORMULAJson = new
                {
                    startDateInLong = objMain.ProPubStrStartDate,
                    endDateInLong = objMain.ProPubStrEndDate,
                    oimJsonAbsolutePath = objMain.ProPubStrOIMjson,
                    freqName = objMain.ProPubStrFreq,
                    returnCode = objMain.PropPubStrCimsId,
                    fillingNumber = objMain.FillingNo,
                    formulaFilePath = Path.Combine(strFormulaFileLocation, objMain.PropPubStrCimsId, "FORMULA-RULES"),
                    resultOutputPath = objMain.ProPubStrOutputPath,
                    uploadId = objMain.FillingNo
                };

                string jsonString = JsonConvert.SerializeObject(jClsFORMULAJson);
                Console.WriteLine(strFileName + " MandatoryValidation InputJson : " + jsonString);

                byte[] bytes = Encoding.UTF8.GetBytes(jsonString);
                // Base64 text contains no spaces or quotes, so the whole JSON travels as one
                // command-line argument without escaping; every 3 bytes become 4 characters, so
                // 300 bytes of JSON become 400 characters.
                string strBase64Input = Convert.ToBase64String(bytes);
                Console.WriteLine(strFileName + " MandatoryValidation InputJson Base64 : " + strBase64Input);

                Process p = new Process();
                p.StartInfo.WorkingDirectory = strFormulaFileLocation;
                if (!string.IsNullOrEmpty(javapath))
                {
                    // An empty or null java path falls back to plain "java", which the operating
                    // system must locate on its search path.
                    p.StartInfo.FileName = javapath;
                }
                else
                {
                    p.StartInfo.FileName = "java";
                }
                // The command line becomes -jar "<jarPath>" "<base64>", quoted so that spaces in
                // the jar path survive.
                p.StartInfo.Arguments = @" -jar """ + jarPath + "\" \"" + strBase64Input + "\"";

                p.StartInfo.UseShellExecute = false;
                p.StartInfo.CreateNoWindow = true;
                // If the executable cannot be found, Start throws Win32Exception, which the
                // dedicated catch below handles.
                p.Start();

                // The timeout is in minutes; a missing or non-numeric value gives 5, which is
                // 300000 ms in WaitForExit.
                if (!int.TryParse(ConfigurationManager.AppSettings["NonXBRLValidatorTimeout"], out int nNonXBRLValidatorTimeout))
                {
                    Console.WriteLine("Unable to find NonXBRLValidatorTimeout key. Setting NonXBRLValidatorTimeout = 5");
                    nNonXBRLValidatorTimeout = 5;
                }
                // The multiplication is unchecked int arithmetic, so settings above 35791 minutes
                // wrap around instead of giving a longer wait.
                p.WaitForExit(nNonXBRLValidatorTimeout * 60 * 1000);
                // After a kill, the jar may have written no output file or only part of one; the
                // existence check below is the only check made.
                if (!p.HasExited) p.Kill();
                p.Dispose();

                // This fixed 20-second delay runs after every run, including ones that exited
                // normally, before the output file is looked for.
                Thread.Sleep(20000);

                // Both names come from case-sensitive text replacement, e.g. ABC_OIM.json becomes
                // ABC_FORMULA_DETAIL.json and ABC_Instance.xml becomes ABC_XBRLError.html. A path
                // without the marker gets the suffix in place of its extension, e.g. ABC.xml becomes
                // ABC_XBRLError.html, so neither input file is read or overwritten as a result.
                objMain.ProPubStrOutputFile = objMain.ProPubStrOIMjson.Contains("OIM.json") ? objMain.ProPubStrOIMjson.Replace("OIM.json", "FORMULA_DETAIL.json") : Path.ChangeExtension(objMain.ProPubStrOIMjson, null) + "_FORMULA_DETAIL.json";
                objMain.ErrorFilePath = objMain.ProPubStrInstFile.Contains("_Instance.xml") ? objMain.ProPubStrInstFile.Replace("_Instance.xml", "_XBRLError.html") : Path.ChangeExtension(objMain.ProPubStrInstFile, null) + "_XBRLError.html";
                objMain.StrErrorFileName = Path.GetFileName(objMain.ErrorFilePath);

                // When no output file exists, nothing is logged and isError keeps the false value
                // set at the start.
                if (File.Exists(objMain.ProPubStrOutputFile))
                {
                    string strJsonOutput = File.ReadAllText(objMain.ProPubStrOutputFile);
                    ClsMandatoryValidationResponse responseObj = new ClsMandatoryValidationResponse();
                    MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(strJsonOutput));
                    // Malformed JSON makes ReadObject throw, which the general catch records as an
                    // error.
                    DataContractJsonSerializer jsonSerializer = new DataContractJsonSerializer(responseObj.GetType());
                    responseObj = jsonSerializer.ReadObject(ms) as ClsMandatoryValidationResponse;
                    ms.Close();

                    if (responseObj.resultStatusMessage == "FAILED")
                    {
                        // The report lands at ErrorFilePath, derived from the instance path above.
                        FunPubCreateHtml(responseObj, objMain.ErrorFilePath);
                        objMain.isError = true;
                    }
                    else
                    {
                        objMain.isError = false;
                    }
                    Console.WriteLine(strFileName + " MandatoryValidation response : " + strJsonOutput);
                }
            }
            catch (Win32Exception win32Ex)
            {
                Console.WriteLine("Win32Exception in MandatoryValidation: " + win32Ex.Message);
                Console.WriteLine($"ErrorCode: {win32Ex.ErrorCode}");
                Console.WriteLine($"NativeErrorCode: {win32Ex.NativeErrorCode}");
                Console.WriteLine("StackTrace: " + win32Ex.StackTrace);
                Console.WriteLine("Source: " + win32Ex.Source);
                objMain.isError = true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error in MandatoryValidation: " + ex.Message + "\n" + ex.StackTrace);
                objMain.isError = true;
                Console.WriteLine("Press any key to exit...");
                // This waits for a key press, so the method does not return until someone presses
                // a key.
                Console.ReadKey();
            }
            return objMain;
        }

        /// <summary>
        /// Builds a single HTML table with one row per failed formula and writes it to
        /// filelocation; write errors are only logged and then wait for a key press.
        /// </summary>
        public static void FunPubCreateHtml(ClsMandatoryValidationResponse Response, string filelocation)
        {
            try
            {
                StringBuilder sb = new StringBuilder();

                sb.Append("<html ><style>table {border-collapse: collapse;width: 100%;}th, td {border: 1px solid black;padding: 8px;text-align: left;}th {background-color: lightyellow;}</style><head></head><body><table border='1px' cellpadding='1' cellspacing='1' " +
                            "bgcolor='lightyellow' style='font-family:Garamond; font-size:smaller'><tr >");
                sb.Append("<th>SR_NO</th><th>TABLE_NAME</th><th>SHEET_NAME</th><th>ERROR_CODE</th><th>ERROR_MESSAGE</th> </tr>");

                // A null list produces a table with only its header row.
                if (Response.failedFormulaList != null)
                {
                    // Rows are numbered from 1 in list order, so three failures get 1, 2 and 3.
                    int nSRNO = 1;
                    foreach (FailedFormulaList item in Response.failedFormulaList)
                    {
                        sb.Append(@"<tr><td>" + nSRNO.ToString() + "</td>");
                        sb.Append(@"<td>" + item.tableName + "</td>");
                        sb.Append(@"<td>" + item.sheetName + "</td>");
                        sb.Append(@"<td>" + item.errorCode + "</td>");
                        sb.Append(@"<td>" + item.errorMessage + "</td></tr>");
                        nSRNO++;
                    }
                }
                sb.Append("</table></body></html>");

                // WriteAllText replaces any report already at this path, such as one left by an
                // earlier run.
                File.WriteAllText(filelocation, sb.ToString());
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error in FunPubCreateHtml: " + ex.Message + "\n" + ex.StackTrace);
                Console.WriteLine("Press any key to exit...");
                Console.ReadKey();
            }
        }
    }
}
