/*
 * Names of the XML tags and attributes in the project databases for communication lines,
 * equipment, cables, specifications, teleports, cameras and power supplies. Code such as
 * BaseFullEquipment reads and writes them through GenXmlHelper. Each value must match the stored
 * files character for character, including spellings such as handleMainEqip.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using ModulesLibrary.utils;
using N = ModulesLibrary.Names.GlobalNames;
using Xh = ModulesLibrary.utils.GenXmlHelper;

namespace ModulesLibrary.Names
{
    /// <summary>
    /// Several constants share one value, so the tag passed with an attribute decides what is read.
    /// AttrLsType and AttrType are both "type". AttrPortName, AttrName and AttrIveprResTableNameTag
    /// are all "name". AttrIdSegmDescr and AttrTelepId are both "id", and AttrArticle and
    /// AttrIveprResTableArticleTag are both "article". Tags come in parent and child pairs, such as
    /// TagLsParent "CommunicLines" around TagLs "CommunicLine" and TagEquipmentParent
    /// "EquipmentList" around TagEquipment "Equipment", and GenXmlHelper calls take both. Changing
    /// any value stops lookups from matching files already written.
    /// </summary>
    public static class XmlNames
    {
        #region Строковые константы Xml файлов,не требующие локализации
        //Ls атрибуты 
        public const string AttrAddressReserve = "addressReserve",
            AttrLsType = "type", AttrHandleMainEquip = "handleMainEqip", AttrHandle = "handle",
            AttrBrand = "brand", AttrManufacturer = "manufacturer",
            AttrIsCanBeRingLs = "IsCanBeRingLs", AttrCoresCount = "coresCount", AttrLength = "length",

            //Ls теги
            TagLs = "CommunicLine", TagLsParent = "CommunicLines", TagCableSegment = "CableSegment",

            //Оборудование атрибуты и значения атрибутов
            AttrIsInpVis = "isInpVis", AttrPositName = "positName", //Имя на плане
            AttrPortCount = "count", AttrPortName = "name", AttrSuppLsTypes = "supportedLsType", AttrType = "type",
            AttrPositType = "positType", AttrPositText = "positText", //Имя в примечании
            AttrMasterLsTypes = "masterLsTypes",

            //Оборудование теги
            TagPort = "port", TagPorts = "ports", TagEquipment = "Equipment", TagRiser = "Riser",
            TagCabinet = "Cabinet", TagVirtBox = "virtBox",

            TagEquipmentParent = "EquipmentList",
            //категории оборудования
            AttrIdCat = "idCat", TagCategory = "category", AttrName = "name",
            AttrCablingHeight = "cablingHeight", AttrMountingHeight = "mountingHeight",
            AttrDocsFileName = "docsFileName", AttrUgoName = "ugoName", AttrDescription = "description",
            AttrArticle = "article", AttrArticleCompat = "articleCompat",
            AttrMaxAddressCnt = "maxAddressCnt", AttrAddressCnt = "addressCnt", AttrMaxLsLength = "maxLsLength",

            //Кабели
            AttrSchemeName = "schemeName",

            //Спецификация
            AttrIsSpecDel = "isSpecDel",

            //Список всего оборудования по проектам
            AttrIsInSpec = "isInSpec", AttrCeilingHeight = "ceilingHeight",

            //БД оборудования
            AttrSpl = "spl",
            AttrIsObsolete = "isObsol",
            AttrCurConsumpStandby = "сurConsumpStandby",
            AttrCurConsumpAlarm = "сurConsumpAlarm",
            AttrVoltage = "voltage",
            AttrOutputVoltage = "outputVoltage",
            AttrAkbInfo = "akbInfo",
            AttrHaspKeyInfo = "keyInfo",
            AttrMainName = "mainName",
            AttrSegmsBetwBlocks = "SegmsBetweenBlocks",
            AttrFirstEquip = "firstEquip",
            AttrLastEquip = "lastEquip",
            AttrIsFirstSegm = "isFirst",
            AttrGroupId = "GroupId",

            //Кабельный журнал
            TagCable = "Cable",
            TagCableParent = "Cables",
            AttrIdSegmDescr = "id",
            AttrGroupCnt = "groupCount",
            AttrCrossSectionCore = "crossSectionCore", AttrCrossSectionCable = "crossSectionCable",
            AttrStandard = "standard", AttrReserve = "reserve",

            //Доп. таблицы
            AttrUnits = "units",
            AttrWeight = "weight",
            AttrUserLsName = "userLsName",
            AttrIsLib = "isLib",
            AttrOutPutDbName = "outputDbName",

            //Средства телепорта
            AttrTelepId = "id",
            AttrTelepDist = "distance",
            AttrIsBorder = "isBorder",

            //Проект
            AttrIsSaved = "isSaved",
            AttrDwgId = "dwgId",
            AttrLsName = "lsName",
            AttrVersion = "version",

            //Треугольники
            AttrImageId = "ImageId", //Идентификатор блока изображения изображений
            AttrXCoordinate = "XCoordinate", //Координата x треугольника
            AttrYCoordinate = "YCoordinate", //Координата y треугольника

            //План здания
            AttrIsMaster = "isMaster",

            AttrPowerValues = "powerValues",
            AttrPower = "power",
            AttrFloorNum = "floorNum",
            AttrCopyGroupId = "copyGroupId",
            AttrLocation = "location",
            AttrIsPriorUserLsName = "isPriorUserLsName",
            //Поворотная камера
            AttrTurn = "turn",
            AttrTilt = "tilt",
            AttrHeeling = "heeling",

            //Камера
            AttrFocusLength = "focusLength",
            AttrFocusLengthRange = "focusLengthRange",
            AttrResolutions = "resolutions",
            AttrResolution = "resolution",
            AttrRecognition = "recognition",
            AttrMatrixSize = "matrixSize",

            //ИВЭПР
            AttrCorridorMode = "corridorMode",
            AttrLsNamesIsLastItemOnBranch = "lsNamesIsLastItemOnBranch",
            AttrIsAlsConnectible = "IsAlsConnectible",
            TagIveprs12Addr = "Iveprs12Addr",
            TagIveprs12Noaddr = "Iveprs12Noaddr",
            TagIveprs24 = "Iveprs24",
            AttrIveprIsAddress = "iveprIsAddress",
            AttrIveprResTableOrderTag = "order",
            AttrIveprResTableITag = "I",
            AttrIveprResTableCTag = "C",
            AttrIveprResTableIveprCTag = "iveprC",
            AttrIveprResTableNameTag = "name",
            AttrIveprResTableBrTag = "br",
            AttrIveprResTableArticleTag = "article";
        #endregion
    }
}
