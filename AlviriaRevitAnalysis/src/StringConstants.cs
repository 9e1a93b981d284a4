namespace Alviria.Revit
{
    /// <summary>
    /// The library's texts and the names of the parameters it writes on analytical objects. The
    /// add-in gives the texts the active language's entries (StringConstantsLocalizer).
    /// </summary>
    public class StringConstants
    {
        public static string SolarisObjectTypeParameterName = "SolarisObjectType";
        public static string LAMatParameterName = "LAMat";
        /// <summary>Holds the id of the analytical view an object belongs to.</summary>
        public static string AnalyticalViewParameterName = "AnalyticalView";

        public static string MassesViewName = "Аналитическая модель масс";
        public static string NoSolidGeometryError = "Элемент без твердотельной геометрии пропущен";
        public static string ObjectCreationError = "Не удалось создать аналитический объект";
        public static string HideObjectsTransactionName = "Скрытие аналитических объектов других видов";
        public static string CreateObjectsTransactionName = "Создание аналитических объектов";
    }
}
