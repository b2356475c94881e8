/*
 * Gathers the program's shared names and mutable global state. This covers paths of the current
 * project and of the program, settings section and key names, item-type and position-type strings,
 * and static lists and flags that commands use to hand data to each other. Most paths are
 * expression-bodied properties built on CurrentProjectDirPath, which reads the global settings XML
 * on every access, so each path follows a project switch without being reset. The flag collections
 * are plain static fields shared by any code in the process.
 */
using ModulesLibrary.LsItems;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using ModulesLibrary.utils;
using static System.String;
// ReSharper disable UnusedAutoPropertyAccessor.Global
// ReSharper disable UnusedMember.Global
// ReSharper disable MemberCanBePrivate.Global
// ReSharper disable FieldCanBeMadeReadOnly.Global
// ReSharper disable ConvertToConstant.Global
// ReSharper disable CheckNamespace

namespace ModulesLibrary.Names
{
    public static class GlobalNames
    {
        /// <summary>
        /// список файлов БД, с которых надо делать BackUp
        /// </summary>
        public static List<string> DbForBakList()
        {
            // A new list is built on each call from the current project paths, so it reflects the
            // project open at call time and callers may change it freely.
            return new List<string>
            {
                LsDbFilePath,
                EquipDbFilePath,
                FittingsDbFilePath
            };
        }

        /// <summary>
        /// Holds the last value that CurrentProjectDirPath returned; it changes only when that
        /// getter runs.
        /// </summary>
        public static string CurrentProjectDirPathBackup { get; set; } = Empty;
        public static bool IsNowBackupSave = false;
        /// <summary>
        /// Reads the CurrentProject key of the PATHS section from the global settings document on
        /// every access and copies the value into CurrentProjectDirPathBackup. The value "none" is
        /// treated elsewhere as no open project.
        /// </summary>
        public static string CurrentProjectDirPath
        {
            get
            {
                XDocument doc = XmlConfigWorker.GetGlobalSettings();
                var res = doc.Root
                          .Element(SettingsNames.SectionPaths)
                          .Element(SettingsNames.KeyCurrentProject).Value; 
                CurrentProjectDirPathBackup = res;
                return res;
            }
        }
        public static string CurrentCmdName { get; set;}
        /// <summary>
        /// The module state files live in the project SETTINGS folder, while
        /// InputModuleStatePathOld points at the same file name directly in the project root.
        /// </summary>
        public static string DropVoltageModuleStatePath => utils.Utils.CombinePaths(ProjectSettingsPath, "DropVoltageModuleState.bin");
        public static string InputModuleStatePath => utils.Utils.CombinePaths(ProjectSettingsPath, "ModuleInputState.bin");
        public static string InputModuleStatePathOld => Path.Combine(CurrentProjectDirPath, "ModuleInputState.bin");
        /// <summary>
        /// Logs go under the user's Documents folder, independent of any project.
        /// </summary>
        public static string LogsDirectoryPath => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Rubezhcad_logs");
        /// <summary>
        /// Program assets resolve from the parent of the assembly directory, not from the project.
        /// </summary>
        public static string ImagesDirectoryPath => Path.Combine(utils.Utils.AssemblyDirectoryParent, "Images");
        public static string SplDebugXmlPath => utils.Utils.CombinePaths(
            utils.Utils.AssemblyDirectoryParent, "Modules", "Assets", "CVD_TstTmpl.xlsx");
        /// <summary>
        /// Three copies of RP_Settings.xml are addressed: a per-user one under local application
        /// data, a per-project one in SETTINGS, and a program default under Modules/Assets.
        /// </summary>
        public static string RcSettingsGlobPath => utils.Utils.CombinePaths(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SelvetraCad", "RP_Settings.xml");
        public static string RcSettingsLocalPath => utils.Utils.CombinePaths(CurrentProjectDirPath, "SETTINGS", "RP_Settings.xml");
        public static string RcSettingsProgPath => utils.Utils.CombinePaths(
            utils.Utils.AssemblyDirectoryParent, "Modules", "Assets", "RP_Settings.xml");
        public static string XmlBackupPathLocal =>
            utils.Utils.CombinePaths(CurrentProjectDirPath, "SETTINGS", "BackupSettings.xml");
        /// <summary>
        /// These are project subfolders: the library XML files below sit in RCL, and the project
        /// database files sit in RCPD.
        /// </summary>
        public static string BackupFolderPath => Path.Combine(CurrentProjectDirPath, "Backups");
        public static string ProjectLibDirectoryPath => Path.Combine(CurrentProjectDirPath, "RCL");
        public static string ProjectDocsDirectoryPath => Path.Combine(CurrentProjectDirPath, "Docs");
        public static string ProjectDwgDirectoryPath => Path.Combine(CurrentProjectDirPath, "DWG");
        public static string ProjectDbDirectoryPath => Path.Combine(CurrentProjectDirPath, "RCPD");
        public static string ProjectSettingsPath => Path.Combine(CurrentProjectDirPath, "SETTINGS");
        public static string CablesLibFilePath => Path.Combine(ProjectLibDirectoryPath, "db_cables.xml");
        public static string FittingsLibFilePath => Path.Combine(ProjectLibDirectoryPath, "db_fittings.xml");
        public static string EquipLibFilePath => Path.Combine(ProjectLibDirectoryPath, "db_equip.xml");
        /// <summary>
        /// Unlike the other library files, this one is read from the _RCL folder under the assembly
        /// directory's parent.
        /// </summary>
        public static string IveprInfoFilePath => Path.Combine(Path.Combine(utils.Utils.AssemblyDirectoryParent, "_RCL"), "db_ivepr_info.xml");
        public static string LsDbFilePath => Path.Combine(ProjectDbDirectoryPath, "db_proj_ls.xml");
        public static string EquipDbFilePath => Path.Combine(ProjectDbDirectoryPath, "db_proj_equip.xml");
        public static string FittingsDbFilePath => Path.Combine(ProjectDbDirectoryPath, "db_proj_fittings.xml");
        /// <summary>
        /// This and the other temp paths sit in a Temp folder under local application data, so they
        /// are per user and shared across projects.
        /// </summary>
        public static string СabJournDbPath => utils.Utils.CombinePaths(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "Temp", "db_cabJournal.xml");
        public static string ProjСatCopyEquipFilePath =>
            Path.Combine(ProjectSettingsPath, "CategEquipEnumCopy.xml");
        /// <summary>
        /// Builds on ProgDirPath from the settings file rather than on the assembly location.
        /// </summary>
        public static string ProgСatCopyEquipFilePath =>
            Path.Combine(ProgDirPath, "Modules", "Assets", "CategEquipEnumCopy.xml");

        public static string WiringDiagrDb => Path.Combine(ProjectLibDirectoryPath, "db_scheme.xml");

        public static string DocTempFilePath => utils.Utils.CombinePaths(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "Temp", "DocTempFilePath.tmp");

        /// <summary>
        /// Temporary drawing folder, under the same local Temp folder.
        /// </summary>
        public static string BackupTempDirectoryPath => utils.Utils.CombinePaths(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "Temp", "TempDwg");

        /// <summary>
        /// Read from the PATHS section of the settings on every access.
        /// </summary>
        public static string ProgDirPath => XmlConfigWorker.Read(SettingsNames.KeyCatalogAplication, SettingsNames.SectionPaths);

        /// <summary>
        /// список Id dwg которые необходимо обновить
        /// </summary>
        public static List<string> DwgIdsToRegen = new List<string>();
        public static string MainVlxName = "RC-OPS.vlx";
        public static string MainMethodName = "RC-OPS-main";
        /// <summary>
        /// This file name is joined to CurrentProjectDirPath by DwgHelper to load the project XML.
        /// </summary>
        public static string ProjectFileName = "RCP.rcad";
        // ReSharper disable IdentifierTypo
        public static string ProjManagProcessName = "MelneTec";
        public static string SpecProcessName = "SelviVo";
        public static string CabJournProcessName = "DalraNor";
        public static string SettingsProcessName = "MiteTor";
        public static string UgoProcessName = "DRALAZA";
        public static bool IsShowBuildBreaks { set; get; } = false;
        // ReSharper restore IdentifierTypo
        public static List<string> ComProcessNames = new List<string>
        {
            ProjManagProcessName,
            SpecProcessName,
            SettingsProcessName,
            CabJournProcessName,
            UgoProcessName
        };

        #region Flags
        /// <summary>
        /// These lists are shared between commands through static state. They start empty and keep
        /// their contents until some code clears them.
        /// </summary>
        public static List<string> EraseLsNames = new List<string>();
        public static List<string> EraseSegmentHandles = new List<string>();
        public static List<string> EraseFittingHandles = new List<string>();
        public static List<string> EraseEquipHandles = new List<string>();
        public static List<string> HandlesToFlattenZ = new List<string>();
        public static bool IsNeedCleanFromBadObjects = false;
        public static List<string> CopyLsNames = new List<string>();
        public static List<Ls> CopyLsList = new List<Ls>();
        public static List<KeyValuePair<string, string>> CopyEquipsHandlePairs = new List<KeyValuePair<string, string>>();
        public static bool IsCopySegments = false;

        public static bool IsShowAutonomsOnSs { get; set; } = true;

        public static Dictionary<string, string> NewTelepIds = new Dictionary<string, string>();


        public static Dictionary<string, CopyData> TelepIdCopyCount = new Dictionary<string, CopyData>();
        
        /// <summary>
        /// Pairs a count set at construction with a running count that always starts at 0.
        /// </summary>
        public class CopyData
        {
            public CopyData(int actualCount)
            {
                ActualCount = actualCount;
                CurrentCount = 0;
            }

            public int CurrentCount { get; set; }
            public int ActualCount { get; set; }
        }
        
        /// <summary>
        /// Empty means no document name is set.
        /// </summary>
        public static string CloseWithoutSaveDocName { get; set; } = Empty;

        public static bool IsRsr3 = true;

        public static bool IsNativeCopy = false;

        public static bool IsNativeErase = false;

        #endregion
    }

    /// <summary>
    /// String identifiers for item kinds. The first four are settable properties with defaults
    /// radio1 to radio4; the rest are plain fields.
    /// </summary>
    public static class ItemTypes
    {
        public static string Krk { get; set;} = "radio1";
        public static string Mrk { get; set;} = "radio3";
        public static string Akp { get; set;} = "radio4";
        public static string Msr { get; set;} = "radio2";
        public static string Area = "area";
        public static string Floor = "floor";
        public static string TermEquipment = "termequipment";
        public static string StandSolution = "standsolut";
        public static string Equipment = "equipment";
        public static string Box = "box";
        public static string Riser = "riser";
        public static string Break = "break";
        public static string Unit = "unit";
        public static string Cabinet = "cabinet";
        public static string Lead = "lead";
    }

    /// <summary>
    /// Static state for typical-floor work: a base floor and a current floor, each with its own
    /// last-number record, plus lookup tables and lists keyed by strings.
    /// </summary>
    public static class TypicalFloorsData
    {
        public static bool IsSetUserMaskBaseFloor { get; set; } = false;
        public static NoAddressEquipLastNum CurFloorLastNum { get; set; }

        public static NoAddressEquipLastNum BaseFloorLastNum { get; set; }
        public static bool IsFloorCopy = false;
        public static Dictionary<string, Ls> NewLsInfoDict = new Dictionary<string, Ls>();
        public static List<List<string>> ImageEquipGroups = new List<List<string>>();
        public static Dictionary<string, List<string>> ImageEquipDict = new Dictionary<string, List<string>>();
        public static Dictionary<string,string> ImageEquipPosNames = new Dictionary<string, string>();
        public static List<List<string>> MrkEquipsGroup = new List<List<string>>();
        public static Dictionary<string, List<string>> MrkEquipDict = new Dictionary<string, List<string>>();
        public static List<Ls> BaseLsList = new List<Ls>();
        public static ModulesLibrary.Items.Floor BaseTypicalFloor = null;
        public static ModulesLibrary.Items.Floor CurTypicalFloor = null;
        public static Dictionary<string, int> LsByTextCntDict = new Dictionary<string, int>();
    }

    /// <summary>
    /// Section and key names for the settings XML read through XmlConfigWorker. SectionPaths
    /// together with KeyCurrentProject and KeyCatalogAplication feed CurrentProjectDirPath and
    /// ProgDirPath above.
    /// </summary>
    public static class SettingsNames
    {
        // Sections    
        public static string SectionCommLines = "CommunicationLines";
        public static string SectionUgo = "UGO";
        public static string SectionLayers = "LAYERS";
        public static string SectionCommon = "COMMON";
        public static string SectionBackup = "BACKUP";
        public static string SectionText = "TEXT";
        public static string SectionPaths = "PATHS";

        // Keys
        public static string KeyCatalogAplication = "RC_main";
        public static string KeyCurrentProject = "CurrentProject";
        public static string KeyIsManagerOpen = "IsManagerOpen";
        public static string KeyLogFileCnt = "LogFileMaxCnt";
        public static string KeyIsAutoUpdateLead = "IsAutoUpdateLead";
        public static string KeyIsCalcAndShowLsLengths = "IsCalcAndShowLsLengths";
        public static string KeyFavourList = "favourList";
        public static string KeyCntBackup = "CntBackup"; // количество бэкапов
        public static string KeyZoneType = "ZoneType"; // тип зоны защиты (радиусная или линейная)
        public static string KeyIsZoneEnabled = "IsZoneEnabled"; // False если зона защиты выключена
        public static string KeyIsAimAtInsertionEnabled = "IsAimAtInsertionEnabled";// True если на извещателях отображается прицел
        public static string KeyIsBoxPositTextEnabled = "BoxPositText"; // True если текст позиций у протяжек включен
        public static string KeyLeadSymbol = "LeadSymbol"; // строковое представление условного знака протяжки
        public static string KeyDefaultCableId = "DEF_CAB_ID";

        public static string KeyIsRunRenumBeforeCabJour = "IsRunRenumBeforeCabJour";
    

        // Tab indexes
        public static string TabUgoIndex = "1";
        public static string TabConnLinesIndex = "2";
        public static string TabLayerIndex = "3";
        public static string TabTextIndex = "4";
        public static string TabOtherIndex = "5";

        /// <summary>
        /// Index of a value inside an entry of the UGO section (Layer, InstallHeight, CableHeight,
        /// PositText, ...), as read by XmlConfigWorker.ReadValueDict.
        /// </summary>
        public enum UgoProp
        {
            InnerPosText = 3
        }

        /// <summary>
        /// Index of a value inside an entry of the communication-line section (Name, Prefix, ...).
        /// </summary>
        public enum CommlinesProp
        {
            InnerPosText = 1
        }
    }
    /// <summary>
    /// Position kinds as lower-case strings. Like the other name fields here, they are mutable
    /// statics, not constants.
    /// </summary>
    public static class PositionTypes
    {
        public static string INCR = "incr";
        public static string ADDRESS = "address";
        public static string NOADDRESS = "noaddress";
        public static string NONE = "none";
    }
    
}
