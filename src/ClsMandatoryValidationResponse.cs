/*
 * ClsMandatoryValidationResponse both carries the settings that Main passes into
 * MandatoryValidation and receives the validator's result JSON, which DataContractJsonSerializer
 * fills by exact, case-sensitive property name. In that result, FailedFormulaList entries supply
 * the rows of the HTML error table, and ExplicitDimensionMap is nested inside each entry.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace MandatoryValidation
{
    public class ClsMandatoryValidationResponse
    {
        public string ProPubStrInstFile { get; set; }
        public string PropPubStrCimsId { get; set; }
        public string ProPubStrStartDateAttribute { get; set; }
        public string ProPubStrEndDateAttribute { get; set; }
        public string ProPubStrOIMjson { get; set; }
        public string ProPubStrFreq { get; set; }
        public string ProPubStrOutputPath { get; set; }
        public int FillingNo { get; set; }
        public string PropPubStrReturnCode { get; set; }
        public string ProPubStrStartDate { get; set; }
        public string ProPubStrEndDate { get; set; }
        public string ProPubStrFormulaFilePath { get; set; }
        public string ProPubStrOutputFile { get; set; }
        public string ErrorFilePath { get; set; }
        public string StrErrorFileName { get; set; }
        /// <summary>
        /// MandatoryValidation sets this on the instance it is given: true when the result reports
        /// FAILED or an exception is caught, otherwise false.
        /// </summary>
        public bool isError { get; set; }
        public string resultStatusCode { get; set; }
        /// <summary>
        /// Only the exact value "FAILED" triggers the HTML error report; null or any other text
        /// counts as a pass.
        /// </summary>
        public string resultStatusMessage { get; set; }
        /// <summary>
        /// Stays null when the result JSON has no matching key; FunPubCreateHtml then writes a
        /// table with only its header row.
        /// </summary>
        public List<FailedFormulaList> failedFormulaList { get; set; }
    }

    public class FailedFormulaList
    {
        public string returnCode { get; set; }
        public string concept { get; set; }
        public ExplicitDimensionMap explicitDimensionMap { get; set; }
        public string errorCode { get; set; }
        public string errorMessage { get; set; }
        public string layOutCode { get; set; }
        public string sheetName { get; set; }
        public string tableName { get; set; }
    }

    public class ExplicitDimensionMap
    {
        /// <summary>
        /// Deserialization binds by exact name, so renaming this property stops it receiving the
        /// matching JSON value.
        /// </summary>
        public string in_rbi_rep_RegionOfBusinessAxis { get; set; }
    }
}
