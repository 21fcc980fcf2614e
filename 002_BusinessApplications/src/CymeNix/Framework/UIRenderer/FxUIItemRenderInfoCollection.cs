/*
 * Holds the ordered UI items of one class render info, checks them as a group and initializes them
 * in list order. The editor attribute lets a designer edit the list through
 * FxUIItemRenderInfoCollectionEditor.
 */
namespace CymeNix.Framework.UIRenderer
{
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;

  [Editor(typeof(FxUIItemRenderInfoCollectionEditor), typeof(System.Drawing.Design.UITypeEditor))]
  public class FxUIItemRenderInfoCollection : List<FxUIItemRenderInfo>
	{
    FxClassRenderInfo classInfo;

    /// <summary>
    /// Constructor of the FxUIItemRenderInfoCollection class.
    /// </summary>
    public FxUIItemRenderInfoCollection(FxClassRenderInfo classInfo)
		{
      this.classInfo = classInfo;
    }

    public FxClassRenderInfo ClassInfo
    {
      get
      {
        return classInfo;
      }
    }

    #region public string IsValid()
    /// <summary>
    /// Returns the first message found, or null. An item's own IsValid result is reported first,
    /// then a repeated ItemName, so groupBox1 appearing twice yields "Duplicate uiItem render info:
    /// groupBox1".
    /// </summary>
    public string IsValid()
    {
      string result = null;
      List<string> names = new List<string>();
      foreach (FxUIItemRenderInfo renderInfo in this)
      {
        result = renderInfo.IsValid();
        if (result == null)
        {
          if (names.Contains(renderInfo.ItemName))
          {
            result = "Duplicate uiItem render info: " + renderInfo.ItemName;
          }
          else
          {
            names.Add(renderInfo.ItemName);
          }
        }
        // Stops at the first message; an empty list returns null.
        if (result != null) break;
      }
      return result;
    }
    #endregion

    #region public void Initialize()
    public void Initialize()
    {
      foreach (FxUIItemRenderInfo renderInfo in this)
      {
        renderInfo.Initialize();
      }
    }
    #endregion
	}
}
