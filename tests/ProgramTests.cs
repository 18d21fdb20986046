/*
 * Tests the mandatory-validation entry points end to end: FunPubCreateHtml's error report on its
 * own, and MandatoryValidation run against a real validator jar through the java launcher. Each
 * test gets a fresh temp folder for the filing and report files, plus a rule folder named by a
 * random id under the working directory. Filing writes the input files and builds the response
 * object that MandatoryValidation takes. Dispose removes both folders after every test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace MandatoryValidation.Tests
{
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance per test, so each test gets its own uniquely named folder
        /// and parallel tests never share report files.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "mv-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Used as a relative path, so the rule folder lands under the current working directory
        /// rather than the temp folder.
        /// </summary>
        readonly string cimsId = "T" + Guid.NewGuid().ToString("N");

        public ProgramTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
            // The HTML-only tests never call Filing, so the rule folder may not exist and Delete
            // would otherwise throw.
            if (Directory.Exists(cimsId)) Directory.Delete(cimsId, true);
        }

        [Fact]
        public void HtmlReportHasOneNumberedRowPerFailedFormulaInListOrder()
        {
            string file = Path.Combine(dir, "ABC_XBRLError.html");
            var response = new ClsMandatoryValidationResponse
            {
                failedFormulaList = new List<FailedFormulaList>
                {
                    new FailedFormulaList { tableName = "T1", sheetName = "S1", errorCode = "E1", errorMessage = "first" },
                    new FailedFormulaList { tableName = "T2", sheetName = "S2", errorCode = "E2", errorMessage = "second" }
                }
            };

            Program.FunPubCreateHtml(response, file);

            string html = File.ReadAllText(file);
            // Rows are numbered from 1 in list order, and the table closes straight after the last
            // row.
            Assert.Contains("<tr><td>1</td><td>T1</td><td>S1</td><td>E1</td><td>first</td></tr>" +
                            "<tr><td>2</td><td>T2</td><td>S2</td><td>E2</td><td>second</td></tr></table>", html);
        }

        [Fact]
        public void HtmlReportForNullListHasHeaderOnly()
        {
            string file = Path.Combine(dir, "ABC_XBRLError.html");
            // A stale report is written first to prove the report replaces the file instead of
            // appending to it.
            File.WriteAllText(file, "old report");

            Program.FunPubCreateHtml(new ClsMandatoryValidationResponse(), file);

            string html = File.ReadAllText(file);
            // With a null list the closing tag follows the header row directly.
            Assert.Contains("<th>ERROR_MESSAGE</th> </tr></table>", html);
            Assert.DoesNotContain("old report", html);
        }

        [Fact]
        public void ValidatorThatCannotStartIsLoggedAndObjMainComesBack()
        {
            var input = Filing("{}", "[]");
            var output = new StringWriter();
            // Console output is captured to check the logged exception, and restored in finally so
            // a failed assertion can't leave later tests writing into this StringWriter.
            TextWriter console = Console.Out;
            Console.SetOut(output);
            try
            {
                // The launcher path does not exist, so starting the process fails with a
                // Win32Exception; the call is expected to log it and return the same object with
                // isError set rather than throw.
                var result = Program.MandatoryValidation(input, Path.Combine(dir, "no-such-java"), JarPath);

                Assert.Same(input, result);
                Assert.True(result.isError);
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.Contains("Win32Exception in MandatoryValidation", output.ToString());
        }

        /// <summary>
        /// Covers both file-naming patterns and a jar folder whose name contains a space.
        /// </summary>
        [Theory]
        [InlineData("ABC_Instance.xml", "ABC_OIM.json", "jar")]
        [InlineData("ABC.xml", "ABC.json", "jar folder")]
        public void FailingFilingWritesReportOfFailedRule(string instanceName, string oimName, string jarFolder)
        {
            string jar = Path.Combine(dir, jarFolder, "validator.jar");
            Directory.CreateDirectory(Path.GetDirectoryName(jar));
            // The validator runs from a copy inside the test folder, so the jar path carries the
            // theory's folder name.
            File.Copy(JarPath, jar);
            // Cash is reported for a date after the filing's end date, so its rule fails.
            var input = Filing(
                "{ \"f1\": { \"value\": \"Bank\", \"dimensions\": { \"concept\": \"r:Name\", \"period\": \"2024-04-01T00:00:00/2025-03-31T00:00:00\" } }," +
                "  \"f2\": { \"value\": \"5\", \"dimensions\": { \"concept\": \"r:Cash\", \"period\": \"2025-04-01T00:00:00\" } } }",
                "[" + Rule("r:Name", "T1", "E1") + "," + Rule("r:Cash", "T2", "E2") + "]", instanceName, oimName);

            var result = Program.MandatoryValidation(input, "java", jar);

            Assert.True(result.isError);
            // The input files must still hold their original content after validation.
            Assert.StartsWith("<xbrl>", File.ReadAllText(Path.Combine(dir, instanceName)));
            Assert.StartsWith("{ \"facts\"", File.ReadAllText(Path.Combine(dir, oimName)));
            string html = File.ReadAllText(Path.Combine(dir, "ABC_XBRLError.html"));
            // Only the failing Cash rule is reported, so its row is numbered 1 and the passing
            // Name rule produces no row.
            Assert.Contains("<tr><td>1</td><td>T2</td><td>Sheet T2</td><td>E2</td><td>Message E2</td></tr></table>", html);
        }

        [Fact]
        public void PassingFilingWritesNoReport()
        {
            var input = Filing(
                "{ \"f1\": { \"value\": \"Bank\", \"dimensions\": { \"concept\": \"r:Name\", \"period\": \"2025-03-31T00:00:00\" } } }",
                "[" + Rule("r:Name", "T1", "E1") + "]");

            var result = Program.MandatoryValidation(input, "java", JarPath);

            // The formula detail JSON is written even when every rule passes.
            Assert.True(File.Exists(Path.Combine(dir, "ABC_FORMULA_DETAIL.json")));
            Assert.False(result.isError);
            Assert.False(File.Exists(Path.Combine(dir, "ABC_XBRLError.html")));
        }

        /// <summary>
        /// Resolved four directories up from the test output folder.
        /// </summary>
        static string JarPath => Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/validator/validator.jar"));

        /// <summary>
        /// Sheet and message text are derived from the table and code, which is how the report
        /// assertion can predict "Sheet T2" and "Message E2".
        /// </summary>
        static string Rule(string concept, string table, string code) =>
            "{ \"concept\": \"" + concept + "\", \"tableName\": \"" + table + "\", \"sheetName\": \"Sheet " + table +
            "\", \"layOutCode\": \"L\", \"errorCode\": \"" + code + "\", \"errorMessage\": \"Message " + code + "\" }";

        // Writes a filing for 2024-04-01 to 2025-03-31 into the temporary folder, and its rules into
        // <FileMandRepoPath>/<CimsId>/FORMULA-RULES, and returns the settings as Main would fill them.
        ClsMandatoryValidationResponse Filing(string facts, string rules, string instanceName = "ABC_Instance.xml", string oimName = "ABC_OIM.json")
        {
            File.WriteAllText(Path.Combine(dir, instanceName),
                "<xbrl><context><period><startDate>2024-04-01</startDate><endDate>2025-03-31</endDate></period></context></xbrl>");
            File.WriteAllText(Path.Combine(dir, oimName), "{ \"facts\": " + facts + " }");
            string ruleFolder = Path.Combine(cimsId, "FORMULA-RULES");
            Directory.CreateDirectory(ruleFolder);
            File.WriteAllText(Path.Combine(ruleFolder, "rules.json"), rules);
            // Paths point at the files just written; start and end attribute names match the
            // element names in the instance XML.
            return new ClsMandatoryValidationResponse
            {
                ProPubStrInstFile = Path.Combine(dir, instanceName),
                PropPubStrCimsId = cimsId,
                ProPubStrStartDateAttribute = "startDate",
                ProPubStrEndDateAttribute = "endDate",
                ProPubStrOIMjson = Path.Combine(dir, oimName),
                ProPubStrFreq = "Yearly",
                ProPubStrOutputPath = dir,
                FillingNo = 1
            };
        }
    }
}
