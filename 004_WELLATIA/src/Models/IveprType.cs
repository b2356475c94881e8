namespace WELLATIA.Models
{
    /// <summary>
    /// Тип ИВЭПР: группа таблицы подбора (db_ivepr_info.xml) и переключатель в окне расчета
    /// </summary>
    public enum IveprType
    {
        Any,
        Addr12,
        Noaddr12,
        Noaddr24
    }
}
