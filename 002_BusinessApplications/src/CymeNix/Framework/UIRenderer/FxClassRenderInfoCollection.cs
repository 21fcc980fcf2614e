/*
 * Lists the class render infos of one FxUIRenderer, checks them as a group and initializes them in
 * list order. The editor attribute lets a designer edit the list through
 * FxClassRenderInfoCollectionEditor.
 */
namespace CymeNix.Framework.UIRenderer
{
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;

  [Editor(typeof(FxClassRenderInfoCollectionEditor), typeof(System.Drawing.Design.UITypeEditor))]
  public class FxClassRenderInfoCollection : System.Collections.Generic.List<FxClassRenderInfo>
	{
    FxUIRenderer renderer;

    /// <summary>
    /// Constructor of the FxClassRenderInfoCollection class.
    /// </summary>
    public FxClassRenderInfoCollection(FxUIRenderer renderer)
    {
      this.renderer = renderer;
    }

    public FxUIRenderer Renderer
    {
      get
      {
        return renderer;
      }
    }

    #region public string IsValid()
    /// <summary>
    /// Returns the first problem found, or null. An entry's own IsValid message is reported first,
    /// then a repeated Name, so names A, B, A yield "Duplicate class render info: A". An empty list
    /// is valid.
    /// </summary>
    public string IsValid()
    {
      string result = null;
      List<string> names = new List<string>();
      foreach (FxClassRenderInfo renderInfo in this)
      {
        result = renderInfo.IsValid();
        if (result == null)
        {
          if (names.Contains(renderInfo.Name))
          {
            result = "Duplicate class render info: " + renderInfo.Name;
          }
          else
          {
            names.Add(renderInfo.Name);
          }
        }
        // Stops at the first message, so later entries are neither checked nor recorded.
        if (result != null) break;
      }
      return result;
    }
    #endregion

    #region public void Initialize()
    public void Initialize()
    {
      foreach (FxClassRenderInfo renderInfo in this)
      {
        renderInfo.Initialize();
      }
    }
    #endregion
  }
}
