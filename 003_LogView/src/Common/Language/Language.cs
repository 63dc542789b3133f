using System.Collections.Generic;
using System.IO;

namespace LogView.Common.Language
{
    /// <summary>
    /// The program's texts. Each property returns the text of the chosen language for its name,
    /// else the English text. clsChangeLanguage.UpdateLanguage stores the chosen language's texts
    /// in CurrentFile, which every start loads.
    /// </summary>
    public sealed class Language
    {
        static readonly Language defaultInstance = new Language();

        /// <summary>
        /// The user's copy of the chosen language's texts; none means English.
        /// </summary>
        internal static readonly string CurrentFile = Path.Combine(
            System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData),
            "Mideno", "LogView", "Language.txt");

        Language()
        {
            LoadTexts(CurrentFile);
        }

        public static Language Default
        {
            get { return defaultInstance; }
        }

        // name -> text of the loaded language; empty for English
        readonly Dictionary<string, string> texts = new Dictionary<string, string>();

        string Text(string name, string english)
        {
            string text;
            return texts.TryGetValue(name, out text) ? text : english;
        }

        /// <summary>
        /// Replaces the loaded texts with the "Name=Text" lines of a file (lines without '=' and
        /// lines starting with '#' are skipped); no file means English.
        /// </summary>
        internal void LoadTexts(string fileName)
        {
            texts.Clear();
            if (fileName == null || !File.Exists(fileName))
                return;
            foreach (string line in File.ReadAllLines(fileName))
            {
                int eq = line.IndexOf('=');
                if (eq <= 0 || line.StartsWith("#"))
                    continue;
                texts[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Replace("\\n", "\n");
            }
        }

        public string About { get { return Text("About", "About"); } }
        public string Amp_Pmax { get { return Text("Amp_Pmax", "Amplitude Pmax"); } }
        public string Amp_Pmin { get { return Text("Amp_Pmin", "Amplitude Pmin"); } }
        public string Amp_VarSkew { get { return Text("Amp_VarSkew", "Amplitude variance/skewness"); } }
        public string Avg_Pmax { get { return Text("Avg_Pmax", "Average Pmax"); } }
        public string Avg_Pmin { get { return Text("Avg_Pmin", "Average Pmin"); } }
        public string Avg_VarSkew { get { return Text("Avg_VarSkew", "Average variance/skewness"); } }
        public string BeforeYouLoadANewSetOfData { get { return Text("BeforeYouLoadANewSetOfData", "before you load a new set of data?"); } }
        public string BottomModule { get { return Text("BottomModule", "Bottom module"); } }
        public string Cancel { get { return Text("Cancel", "Cancel"); } }
        public string cE { get { return Text("cE", "cE"); } }
        public string ChangeView { get { return Text("ChangeView", "Change view"); } }
        public string ClickConnect { get { return Text("ClickConnect", "Place the optical eye on the meter and click Connect."); } }
        public string COMportForAutodetection { get { return Text("COMportForAutodetection", "COM port for autodetection"); } }
        public string ComPortSettings { get { return Text("ComPortSettings", "COM port settings"); } }
        public string ConfigNo { get { return Text("ConfigNo", "Config no."); } }
        public string ConfigurationLog { get { return Text("ConfigurationLog", "Configuration log"); } }
        public string Connect { get { return Text("Connect", "Connect"); } }
        public string ConnectNewMeter { get { return Text("ConnectNewMeter", "Connect new meter"); } }
        public string ConnectToMeter { get { return Text("ConnectToMeter", "Connect to meter"); } }
        public string Contact { get { return Text("Contact", "Contact"); } }
        public string CustomerNo { get { return Text("CustomerNo", "Customer no."); } }
        public string cV { get { return Text("cV", "cV"); } }
        public string DailyLog { get { return Text("DailyLog", "Daily log"); } }
        public string DataLogger { get { return Text("DataLogger", "Data logger"); } }
        public string Date { get { return Text("Date", "Date"); } }
        public string dE { get { return Text("dE", "dE"); } }
        public string DoYouWantToInstallMidenoUsbDriver { get { return Text("DoYouWantToInstallMidenoUsbDriver", "Do you want to install the Mideno USB driver?"); } }
        public string DoYouWishToSaveTheData { get { return Text("DoYouWishToSaveTheData", "Do you wish to save the data"); } }
        public string dV { get { return Text("dV", "dV"); } }
        public string E1 { get { return Text("E1", "E1"); } }
        public string E2 { get { return Text("E2", "E2"); } }
        public string E3 { get { return Text("E3", "E3"); } }
        public string E4 { get { return Text("E4", "E4"); } }
        public string E5 { get { return Text("E5", "E5"); } }
        public string E6 { get { return Text("E6", "E6"); } }
        public string E7 { get { return Text("E7", "E7"); } }
        public string E8 { get { return Text("E8", "E8"); } }
        public string E9 { get { return Text("E9", "E9"); } }
        public string Effect1 { get { return Text("Effect1", "Power1"); } }
        public string Error { get { return Text("Error", "Error"); } }
        public string Exit { get { return Text("Exit", "Exit"); } }
        public string Flow { get { return Text("Flow", "Flow"); } }
        public string Flow1 { get { return Text("Flow1", "Flow1"); } }
        public string Flow1Max { get { return Text("Flow1Max", "Flow1 max"); } }
        public string Flow1MaxDate { get { return Text("Flow1MaxDate", "Flow1 max date"); } }
        public string Flow1Min { get { return Text("Flow1Min", "Flow1 min"); } }
        public string Flow1MinDate { get { return Text("Flow1MinDate", "Flow1 min date"); } }
        public string Flow2 { get { return Text("Flow2", "Flow2"); } }
        public string ForMultical302And402 { get { return Text("ForMultical302And402", "For MULTICAL 302 and 402, activate the optical communication on the meter first."); } }
        public string From { get { return Text("From", "From"); } }
        public string Help { get { return Text("Help", "Help"); } }
        public string HourCounter { get { return Text("HourCounter", "Hour counter"); } }
        public string HourlyLog { get { return Text("HourlyLog", "Hourly log"); } }
        public string HourlyLogWithDifferenceEnergy { get { return Text("HourlyLogWithDifferenceEnergy", "Hourly log with difference energy"); } }
        public string HourlyLogWithDifferenceVolume { get { return Text("HourlyLogWithDifferenceVolume", "Hourly log with difference volume"); } }
        public string HourlyLogWithKMPDataPort { get { return Text("HourlyLogWithKMPDataPort", "Hourly log with KMP data port"); } }
        public string HourlyLogWithPQLimitter { get { return Text("HourlyLogWithPQLimitter", "Hourly log with PQ limiter"); } }
        public string Info { get { return Text("Info", "Info"); } }
        public string InfoBitsHourCounter { get { return Text("InfoBitsHourCounter", "Info bits hour counter"); } }
        public string InfoHourCounter { get { return Text("InfoHourCounter", "Info hour counter"); } }
        public string InfoLog { get { return Text("InfoLog", "Info log"); } }
        public string Information { get { return Text("Information", "Information"); } }
        public string InputA { get { return Text("InputA", "Input A"); } }
        public string InputB { get { return Text("InputB", "Input B"); } }
        public string IntervalLog { get { return Text("IntervalLog", "Interval log"); } }
        public string KmpLogger { get { return Text("KmpLogger", "KMP logger"); } }
        public string LastUpdate { get { return Text("LastUpdate", "Last update"); } }
        public string Load { get { return Text("Load", "Load"); } }
        public string LogViewPRIVITIARegistration { get { return Text("LogViewPRIVITIARegistration", "LogView PRIVITIA registration"); } }
        public string LostTheConnectionToTheMeter { get { return Text("LostTheConnectionToTheMeter", "Lost the connection to the meter"); } }
        public string M1 { get { return Text("M1", "M1"); } }
        public string M2 { get { return Text("M2", "M2"); } }
        public string Mail { get { return Text("Mail", "Mail"); } }
        public string Maximum { get { return Text("Maximum", "Maximum"); } }
        public string Meter { get { return Text("Meter", "Meter"); } }
        public string MeterDetails { get { return Text("MeterDetails", "Meter details"); } }
        public string MeterType { get { return Text("MeterType", "Meter type"); } }
        public string Minimum { get { return Text("Minimum", "Minimum"); } }
        public string MinuteLog1 { get { return Text("MinuteLog1", "Minute log 1"); } }
        public string MinuteLog2 { get { return Text("MinuteLog2", "Minute log 2"); } }
        public string Minutes { get { return Text("Minutes", "minutes"); } }
        public string Month { get { return Text("Month", "Month"); } }
        public string MonthlyLog { get { return Text("MonthlyLog", "Monthly log"); } }
        public string Name { get { return Text("Name", "Name"); } }
        public string No { get { return Text("No", "No"); } }
        public string NoComPortAvailablePleaseConnectAMidenoUsbOpticalReadoutHead { get { return Text("NoComPortAvailablePleaseConnectAMidenoUsbOpticalReadoutHead", "No COM port available. Please connect a Mideno USB optical readout head."); } }
        public string NoInfo { get { return Text("NoInfo", "No info"); } }
        public string NotAvailable { get { return Text("NotAvailable", "Not available"); } }
        public string NumberOfReadings { get { return Text("NumberOfReadings", "Number of readings"); } }
        public string OfflineMode { get { return Text("OfflineMode", "Offline mode"); } }
        public string OK { get { return Text("OK", "OK"); } }
        public string OneReadingPer { get { return Text("OneReadingPer", "One reading per"); } }
        public string Output { get { return Text("Output", "Output"); } }
        public string P1 { get { return Text("P1", "P1"); } }
        public string P1Avg { get { return Text("P1Avg", "P1 avg"); } }
        public string P2 { get { return Text("P2", "P2"); } }
        public string P2Avg { get { return Text("P2Avg", "P2 avg"); } }
        public string PlaceOpticalEyeOnMeter { get { return Text("PlaceOpticalEyeOnMeter", "Place the optical eye on the meter"); } }
        public string Power1Max { get { return Text("Power1Max", "Power1 max"); } }
        public string Power1MaxDate { get { return Text("Power1MaxDate", "Power1 max date"); } }
        public string Power1Min { get { return Text("Power1Min", "Power1 min"); } }
        public string Power1MinDate { get { return Text("Power1MinDate", "Power1 min date"); } }
        public string PressureAverage { get { return Text("PressureAverage", "Pressure average"); } }
        public string PressureLog { get { return Text("PressureLog", "Pressure log"); } }
        public string PressureMax { get { return Text("PressureMax", "Pressure max"); } }
        public string PressureMin { get { return Text("PressureMin", "Pressure min"); } }
        public string PressureSkewness { get { return Text("PressureSkewness", "Pressure skewness"); } }
        public string PressureVariance { get { return Text("PressureVariance", "Pressure variance"); } }
        public string ProgramErrorIn { get { return Text("ProgramErrorIn", "Program error in"); } }
        public string ProgramLanguage { get { return Text("ProgramLanguage", "Language"); } }
        public string Read { get { return Text("Read", "Read"); } }
        public string Reset_ { get { return Text("Reset_", "Reset"); } }
        public string RestartToChangeLanguage { get { return Text("RestartToChangeLanguage", "The program restarts to change the language."); } }
        public string Samples { get { return Text("Samples", "Samples"); } }
        public string Save_ { get { return Text("Save_", "Save"); } }
        public string SaveData { get { return Text("SaveData", "Save data"); } }
        public string SelectAll { get { return Text("SelectAll", "Select all"); } }
        public string SelectMeter { get { return Text("SelectMeter", "Select the meter to show saved data for"); } }
        public string SelectMidenoUsbIfAvailable { get { return Text("SelectMidenoUsbIfAvailable", "Select Mideno USB if available"); } }
        public string SelectNone { get { return Text("SelectNone", "Select none"); } }
        public string SelectOneOrMoreRegisters { get { return Text("SelectOneOrMoreRegisters", "Select one or more registers"); } }
        public string SelectRegisters { get { return Text("SelectRegisters", "Select registers"); } }
        public string SerialNo { get { return Text("SerialNo", "Serial no."); } }
        public string Settings { get { return Text("Settings", "Settings"); } }
        public string SoftwareVersion { get { return Text("SoftwareVersion", "Software version"); } }
        public string Start { get { return Text("Start", "Start"); } }
        public string Starting { get { return Text("Starting", "Starting ..."); } }
        public string StartTime { get { return Text("StartTime", "Start time"); } }
        public string Stop { get { return Text("Stop", "Stop"); } }
        public string SWAttemptLog { get { return Text("SWAttemptLog", "SW attempt log"); } }
        public string SWSuccessLog { get { return Text("SWSuccessLog", "SW success log"); } }
        public string T1 { get { return Text("T1", "T1"); } }
        public string T1_T2 { get { return Text("T1_T2", "T1-T2"); } }
        public string T1Avg { get { return Text("T1Avg", "T1 avg"); } }
        public string T2 { get { return Text("T2", "T2"); } }
        public string T2Avg { get { return Text("T2Avg", "T2 avg"); } }
        public string T3 { get { return Text("T3", "T3"); } }
        public string T3Avg { get { return Text("T3Avg", "T3 avg"); } }
        public string T4 { get { return Text("T4", "T4"); } }
        public string TA2 { get { return Text("TA2", "TA2"); } }
        public string TA3 { get { return Text("TA3", "TA3"); } }
        public string TempAmbient { get { return Text("TempAmbient", "Ambient temperature"); } }
        public string TempAmbientAvg { get { return Text("TempAmbientAvg", "Ambient temperature avg"); } }
        public string TempAmbientMax { get { return Text("TempAmbientMax", "Ambient temperature max"); } }
        public string TempAmbientMin { get { return Text("TempAmbientMin", "Ambient temperature min"); } }
        public string TempMedia { get { return Text("TempMedia", "Media temperature"); } }
        public string TempMediaAvg { get { return Text("TempMediaAvg", "Media temperature avg"); } }
        public string TempMediaMax { get { return Text("TempMediaMax", "Media temperature max"); } }
        public string TempMediaMin { get { return Text("TempMediaMin", "Media temperature min"); } }
        public string ThereIsNoDataForTheSelectedDays { get { return Text("ThereIsNoDataForTheSelectedDays", "There is no data for the selected days"); } }
        public string ThereIsNoDataForTheSelectedHours { get { return Text("ThereIsNoDataForTheSelectedHours", "There is no data for the selected hours"); } }
        public string ThereIsNoDataForTheSelectedMonths { get { return Text("ThereIsNoDataForTheSelectedMonths", "There is no data for the selected months"); } }
        public string ThereIsNoDataForTheSelectedYears { get { return Text("ThereIsNoDataForTheSelectedYears", "There is no data for the selected years"); } }
        public string ThereIsNoDataInTheLogger { get { return Text("ThereIsNoDataInTheLogger", "There is no data in the logger"); } }
        public string To { get { return Text("To", "To"); } }
        public string TopModule { get { return Text("TopModule", "Top module"); } }
        public string UnableToReadData { get { return Text("UnableToReadData", "Unable to read data"); } }
        public string UnknownMeterType { get { return Text("UnknownMeterType", "Unknown meter type"); } }
        public string UnknownModule { get { return Text("UnknownModule", "Unknown module"); } }
        public string Update_ { get { return Text("Update_", "Update"); } }
        public string OpenFolder { get { return Text("OpenFolder", "Open folder"); } }
        public string UsbDriverOfferedAtNextStart { get { return Text("UsbDriverOfferedAtNextStart", "The Mideno USB driver is offered again at the next start."); } }
        public string ReadingLoggerSettings { get { return Text("ReadingLoggerSettings", "Reading the logger settings ..."); } }
        public string UserManual { get { return Text("UserManual", "User manual"); } }
        public string V1 { get { return Text("V1", "V1"); } }
        public string V1Reverse { get { return Text("V1Reverse", "V1 reverse"); } }
        public string V2 { get { return Text("V2", "V2"); } }
        public string VA { get { return Text("VA", "VA"); } }
        public string VB { get { return Text("VB", "VB"); } }
        public string Version { get { return Text("Version", "Version"); } }
        public string Volume { get { return Text("Volume", "Volume"); } }
        public string WaterInfoBits { get { return Text("WaterInfoBits", "Water info bits"); } }
        public string Web { get { return Text("Web", "Web"); } }
        public string Year { get { return Text("Year", "Year"); } }
        public string YearlyLog { get { return Text("YearlyLog", "Yearly log"); } }
        public string Yes { get { return Text("Yes", "Yes"); } }
    }
}
