/*
 * Holds the plugin's user-facing Russian texts as static string fields: the application title,
 * ribbon tab, panel and button labels, dialog captions, log lines, result messages, transaction
 * names and activation messages. The fields are public and not readonly, so any code can replace a
 * value at run time. Shared name prefixes group the strings by where they appear.
 */
namespace ObvaTix.Revit.Masses
{
	partial class StringConstants
	{
		/// <summary>
		/// Used as the caption of every message box shown through MessageBoxUtils.
		/// </summary>
		public static string APPLICATION_NAME = "BRIRATIA:Форматор v1.0";

        public static string RIBBON_TAB_TITLE = "BRIRATIA";
        public static string RIBBON_GROUP_TITLE = "Форматор";
        public static string RIBBON_BUTTON_CREATE_TITLE = "Создать модель";
        public static string RIBBON_BUTTON_CREATE_TOOLTIP = "Открыть диалог с настройками создания модели.";
        /// <summary>
        /// The create, update and clear buttons each have a title and a tooltip; by their texts,
        /// update clears the current model and rebuilds it with the settings used before, and clear
        /// deletes analytical objects whose target analytical view was deleted.
        /// </summary>
        public static string RIBBON_BUTTON_UPDATE_TITLE = "Обновить";
        public static string RIBBON_BUTTON_UPDATE_TOOLTIP = "Очистка текущей модели и создание новой с настройками использованными ранее.";
        public static string RIBBON_BUTTON_CLEAR_TITLE = "Очистить";
        public static string RIBBON_BUTTON_CLEAR_TOOLTIP = "Удаление всех аналитических объектов, целевой аналитический вид которых был удален.";

        // Preferenced window
        public static string MODEL_CREATION_DIALOG_TITLE = "Создание модели";
        /// <summary>
        /// Captions for the model creation dialog: grid step and precision, construction and
        /// demolition phases, the shell and phases groups, and the start and cancel buttons.
        /// </summary>
        public static string MODEL_CREATION_DIALOG_LBL_STEP_TEXT = "Шаг сетки";
        public static string MODEL_CREATION_DIALOG_LBL_PRECISION_TEXT = "Точность";
        public static string MODEL_CREATION_DIALOG_LBL_CREATION_PHASE_TEXT = "Возведение";
        public static string MODEL_CREATION_DIALOG_LBL_DEMOLITION_PHASE_TEXT = "Снос";
        public static string MODEL_CREATION_DIALOG_GBX_SHELL_TEXT = "Оболочка";
        public static string MODEL_CREATION_DIALOG_GBX_PHASE_TEXT = "Стадии";
        public static string MODEL_CREATION_DIALOG_BTN_START_TEXT = "Старт";
        public static string MODEL_CREATION_DIALOG_BTN_CANCEL_TEXT = "Отмена";

        // Progress window
        public static string CREATION_PROGRESS_DIALOG_TITLE                 = "Создание модели";
        public static string CREATION_PROGRESS_DIALOG_BTN_CANCEL_TEXT       = "Отмена";
        public static string CREATION_PROGRESS_DIALOG_LBL_TIME_LEFT_TEXT    = "Завершится через";
        /// <summary>
        /// The last progress text reads "Calculating..", a wording for when no remaining time is
        /// known yet.
        /// </summary>
        public static string CREATION_PROGRESS_DIALOG_LBL_TIME_LEFT_UNDEFINED = "Рассчитывается..";

        // Logger
        public static string LOG_MESSAGES_CREATION_INITIATE = "Запущен процесс создания светотехнической модели.";
        /// <summary>
        /// CREATION_INITIATE matches START word for word, CREATION_COMPLETE matches COMPLETE, and
        /// CREATION_FAILED matches FAILED; the completion and failure texts end with the label
        /// "time spent" and no value or separator after it.
        /// </summary>
        public static string LOG_MESSAGES_CREATION_COMPLETE = "Cоздание аналитической модели завершено. Затраченное время";
        public static string LOG_MESSAGES_CREATION_FAILED = "Аналитическая модель не была создана. Затраченное время";
        public static string LOG_MESSAGES_INITIAL_VIEW_TITLE = "Исходный вид";
        /// <summary>
        /// These labels name a count or setting, such as visible objects, forms, stairs,
        /// multi-storey stairs, doors, windows, grid step and grid precision, and carry no number
        /// themselves.
        /// </summary>
        public static string LOG_MESSAGES_VISIBLE_ELEMENTS_COUNT = "Количество видимых объектов";
        public static string LOG_MESSAGES_FORMS_COUNT = "Количество форм";
        public static string LOG_MESSAGES_STAIRS_COUNT = "Количество лестниц";
        public static string LOG_MESSAGES_MULTI_STOREY_STAIRS_COUNT = "Количество многоэтажных лестниц";
        public static string LOG_MESSAGES_DOORS_COUNT = "Количество дверей";
        public static string LOG_MESSAGES_WINDOWS_COUNT = "Количество окон";
        public static string LOG_MESSAGES_GRID_STEP = "Шаг сетки";
        public static string LOG_MESSAGES_GRID_PRECISION = "Точность сетки";
        public static string LOG_MESSAGES_VIEW_ACTIVATION = "Активация аналитического 3D вида.";
        public static string LOG_MESSAGES_START = "Запущен процесс создания светотехнической модели.";
        public static string LOG_MESSAGES_SHELL_CALCULATION = "Запущен процесс расчета внешней оболочки здания.";
        public static string LOG_MESSAGES_SHELL_CALCULATION_COMPLETE = "Расчет внешней оболочки здания завершен.";
        public static string LOG_MESSAGES_VIEW_CREATION = "Создание аналитического 3D вида.";
        public static string LOG_MESSAGES_VIEW_CREATION_SUCCESS = "Аналитический 3D вид успешно создан.";
        public static string LOG_MESSAGES_VIEW_CREATION_FAILED = "Создание аналитической модели остановлено.";
        public static string LOG_MESSAGES_VIEW_ELEMENTS_CREATION_START = "Запуск создания аналитических объектов.";
        public static string LOG_MESSAGES_VIEW_ELEMENTS_CREATION_COMPLETE = "Cоздание аналитических объектов завершено.";
        public static string LOG_MESSAGES_COMPLETE = "Cоздание аналитической модели завершено. Затраченное время";
        public static string LOG_MESSAGES_FAILED = "Аналитическая модель не была создана. Затраченное время";
        public static string LOG_MESSAGES_ACTIVE_PROJECT = "Активный проект";
        public static string LOG_MESSAGES_ACTIVE_VIEW = "Активный вид";

        // Messages
        public static string MESSAGES_ERROE_DURING_ANALYTICAL_OBJECTS_CREATION = "Аналитическая модель не была создана: Неудалось создать один или несколько аналитических объектов. Дополнительную информацию можно найти в журнале создания модели.";
        /// <summary>
        /// The clear result reads "Cleanup finished. Objects removed" with no count; the
        /// free-version texts state that the object limit was exceeded and label forms, elements
        /// and the limit.
        /// </summary>
        public static string MESSAGES_CLEAR_COMPLETE = "Очистка завершена. Удалено объектов";
        public static string FREE_VALIDATION_FAILED_MESSAGE = "Превышено ограничение бесплатной версии на количество обрабатываемых объектов.";
        public static string FREE_VALIDATION_FAILED_FORMS = "Форм";
        public static string FREE_VALIDATION_FAILED_ELEMENTS = "Элементов";
        public static string FREE_VALIDATION_FAILED_LIMIT = "Ограничение";

        // Transactions
        public static string TRANSACTIONS_CLEAR_COMMAND_NAME = "Удаление неиспользуемых аналитических объектов";
        /// <summary>
        /// Names for the cleanup transaction, the view creation transaction and the shell
        /// calculation operation; the view creation name is the only English text here.
        /// </summary>
        public static string TRANSACTIONS_VIEW_CREATION_NAME = "View creation";
        public static string OPERATIONS_SHELL_CALCULATION = "Расчет внешней оболочки";

        /// <summary>
        /// Each activation message begins with its own code, EP100 to EP111. EP100 and EP106 report
        /// success, and EP101, EP102 and EP111 share one unknown-error text, with EP111 lacking the
        /// final period. The rest cover a security failure, a plugin left unactivated, cancellation
        /// by the user, an expired license, a missing or mismatched USB protection key, and a
        /// protected-library error that may need administrator rights.
        /// </summary>
        public static string ACTIVATION_ERR_EP100 = "EP100. Успешно.";
        public static string ACTIVATION_ERR_EP101 = "EP101. Неизвестная ошибка активации.";
        public static string ACTIVATION_ERR_EP102 = "EP102. Неизвестная ошибка активации.";
        public static string ACTIVATION_ERR_EP103 = "EP103. Ошибка безопасности. Плагин не был активирован. Пожалуйста, переустановите плагин и убедитесь, что используете верный ключ активации лицензии.";
        public static string ACTIVATION_ERR_EP104 = "EP104. Плагин не был активирован. Пожалуйста, переустановите плагин.";
        public static string ACTIVATION_ERR_EP105 = "EP105. Активация отменена пользователем.";
        public static string ACTIVATION_ERR_EP106 = "EP106. Активация выполнена успешно.";
        public static string ACTIVATION_ERR_EP107 = "EP107. Срок действия лицензии истек. Пожалуйста, переустановите плагин и введите новый ключ активации лицензии.";
        public static string ACTIVATION_ERR_EP108 = "EP108. Пожалуйста, подключите USB-ключ защиты к компьютеру";
        public static string ACTIVATION_ERR_EP109 = "EP109. Подключен USB-ключ от другой программы или плагина.";
        public static string ACTIVATION_ERR_EP110 = "EP110. Ошибка работы с защищенной библиотекой. Возможно не достаточно прав для работы с файловой системой. Переустановите плагин и запустите с правами администратора.";
        public static string ACTIVATION_ERR_EP111 = "EP111. Неизвестная ошибка активации";
    }
}
