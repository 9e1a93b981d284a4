/*
 * Holds a lighting analytical model and an empty map of reference groups keyed by Int32 for
 * building analytical elements. The base createWindow builds nothing and returns null, so
 * subclasses override it. Disposal follows the standard IDisposable pattern.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace Alviria.Revit.Analysis
{
  class LightingAnalyticalModelElementsFactory : IDisposable
  {
    LightingAnalyticalModel model_ = null;

    /// <summary>
    /// Initialized at construction, so the map is never null, even before any group is added.
    /// </summary>
    Dictionary<Int32, AnalyticalModelElementReferenceGroup> groups_ =
      new Dictionary<Int32, AnalyticalModelElementReferenceGroup>();

    public LightingAnalyticalModelElementsFactory(LightingAnalyticalModel model)
    {
      model_ = model;
    }

    void release()
    {
    }

    #region Public interface 

    //----------------------------------------------------------------------------------//
    // Windows.
    //----------------------------------------------------------------------------------//

    public virtual LightingAnalyticalModelWindow createWindow(
      FamilyInstance             parent,
      List<GeometryObject>       analyticalGeometry
    )
    {
      // The base factory creates no window; callers must expect null unless a subclass overrides
      // this.
      return null;
    }

    #endregion

    #region Lifecycle

    /// <summary>
    /// disposing is true when called from Dispose().
    /// </summary>
    protected virtual void Dispose(Boolean disposing)
    {
      if (disposing)
      {
      }
    }

    /// <summary>
    /// Passing true lets overrides of Dispose(Boolean) release managed state; SuppressFinalize then
    /// stops the garbage collector from running a finalizer for this instance.
    /// </summary>
    public void Dispose()
    {
      Dispose(true);

      GC.SuppressFinalize(this);
    }

    #endregion
  }
}
