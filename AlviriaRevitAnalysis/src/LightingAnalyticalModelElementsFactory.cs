using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace Alviria.Revit.Analysis
{
  class LightingAnalyticalModelElementsFactory : IDisposable
  {
    LightingAnalyticalModel model_ = null;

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
    /// A_0 is true when called from Dispose().
    /// </summary>
    protected virtual void Dispose(Boolean A_0)
    {
      if (A_0)
      {
      }
    }

    public void Dispose()
    {
      Dispose(true);

      GC.SuppressFinalize(this);
      // Keeps this instance reachable until the finalizer suppression above has run.
      GC.KeepAlive(this);
    }

    #endregion
  }
}
