using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.Exceptions;

using Alviria.Revit;

namespace Alviria.Revit.Analysis
{
    /// <summary>
    /// Класс, описывающий поручень, для пожарного анализа
    /// </summary>
    public class FireAnalyticalRailing : AnalyticalRailing
    {
        /// <summary>
        /// Создает экземпляр класса, описывающего поручень, для пожарного анализа
        /// </summary>
        /// <param name="sketchCurve">Кривая</param>
        /// <param name="height">Высота</param>
        /// <param name="owner">Владелец</param>
        public FireAnalyticalRailing( Curve sketchCurve, double height, AnalyticalModel owner ) : base( sketchCurve, height, owner ) {
        }

        /// <summary>
        /// Создает экземпляр класса, описывающего поручень, для пожарного анализа
        /// </summary>
        /// <param name="directShape">Прямая форма</param>
        /// <param name="owner">Владелец</param>
        public FireAnalyticalRailing( DirectShape directShape, FireAnalyticalModel owner ) : base( directShape, owner ) {
        }

        /// <summary>
        /// Unlike the DirectShape overload, this constructor accepts any AnalyticalModel as owner,
        /// not only a FireAnalyticalModel.
        /// </summary>
        public FireAnalyticalRailing(Railing railing, AnalyticalModel owner) : base(railing, owner) {
        }

        /// <summary>
        /// Обновить параметры ...
        /// </summary>
        public override void UpdateEntity( ) {
            // Railings add no update logic of their own; all updating is left to the base class.
            base.UpdateEntity( );
        }

        /// <summary>
        /// Установить параметры
        /// </summary>
        public void SetParameters( ) {
            // The object type is written as text, so the parameter holds the string form of
            // m_AnalyticalType rather than its numeric value.
            SetParameter( StringConstants.SolarisObjectTypeParameterName, AnalyticalObjectTypeString.GetString( m_AnalyticalType ) );
        }
    }

    /// <summary>
    /// Объект, описывающий свойства аналитической перекрытия
    /// </summary>
    public class FireAnalyticalPropertyObject : AnalyticalPropertyObject
    {
        /// <summary>
        /// Создает экземпляр класса, описывающего свойства аналитической перекрытия
        /// </summary>
        /// <param name="owner">Владелец</param>
        public FireAnalyticalPropertyObject( FireAnalyticalModel owner ) : base( owner ) {
        }

        /// <summary>
        /// Создает экземпляр класса, описывающего свойства аналитической перекрытия
        /// </summary>
        /// <param name="directShape">Прямая форма</param>
        /// <param name="owner">Владелец</param>
        public FireAnalyticalPropertyObject( DirectShape directShape, FireAnalyticalModel owner ) : base( directShape, owner ) { }

        /// <summary>
        /// Обновить параметры ...
        /// </summary>
        public override void UpdateEntity( ) {
        }

        /// <summary>
        /// Установить параметры
        /// </summary>
        public void SetParameters( ) {
            // The material value is the fixed text "0,0,97,0", the same literal the crop box
            // writes, so both objects always carry identical material data.
            SetParameter( StringConstants.LAMatParameterName,  "0,0,97,0" );
        }
    }

    /// <summary>
    /// Объект, описывающий область расчета
    /// </summary>
    public class FireAnalyticalCropBoxObject : AnalyticalCropBoxObject
    {

        /// <summary>
        /// The offsets are passed to the base class unchanged, with no checks here.
        /// </summary>
        public FireAnalyticalCropBoxObject( FireAnalyticalModel owner, double widthOffset, double depthOffset, double heightOffset )
            : base( owner, widthOffset, depthOffset, heightOffset ) {
        }

        public FireAnalyticalCropBoxObject( FireAnalyticalModel owner ) : base( owner ) {
        }

        /// <summary>
        /// Restores the crop box from an existing DirectShape in the model.
        /// </summary>
        public FireAnalyticalCropBoxObject(DirectShape directShape, FireAnalyticalModel owner) : base(directShape, owner) {
        }

        /// <summary>
        /// Обновить параметры ...
        /// </summary>
        public override void UpdateEntity( ) {
        }

        /// <summary>
        /// Установить параметры
        /// </summary>
        public void SetParameters( ) {
            // Same fixed material text as FireAnalyticalPropertyObject; change both together if
            // the value must stay shared.
            SetParameter( StringConstants.LAMatParameterName,  "0,0,97,0" );

        }

    }
}
