/*
 * Stores named template records in the "Templates" table, each with a TemplateFile property that
 * stays out of both the database and the UI. Access to properties by name goes through
 * GetPropertyValue and SetPropertyValue. These handle "TemplateFile" themselves and pass every
 * other name to the base class. Validate runs the base validation first. It then looks up
 * templates with the same Name and reports a duplicate unless the first match is this object.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

using CymeNix.Framework;
using CymeNix.Framework.UI;

namespace CymeNix.Supervisor.Objects {
  [FxClass(MatrixView = View.Details, TableName = "Templates")]
  [Serializable()]
  public class SpvTemplate: FxDBObject {
    FxFile templateFile;

    public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) {
      base.GetObjectData(info, context);
    }

    public SpvTemplate(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
      : base(info, context) {
      base.AfterSerializeConstructor(info, typeof(SpvTemplate));
    }

    public SpvTemplate() {
      
    }

    /// <summary>
    /// Description behaves exactly like the base property, but Sites = None keeps it from being
    /// shown anywhere the attribute controls.
    /// </summary>
    [FxProperty(Sites = FxPropertySites.None)]
    public override string Description {
      get {
        return base.Description;
      }
      set {
        base.Description = value;
      }
    }

    [FxProperty(NoDB = true, NoUI = true, FileType = FxFileType.UnitConf, FileExtension = "xml", Cloned = true)]//NoTrans
    public FxFile TemplateFile {
      get { return templateFile; }
      set {
        if (templateFile != value) {
          templateFile = value;
        }
      }
    }

    /// <summary>
    /// find reports whether this class or a base class recognised the name: the default branch
    /// clears it so the base lookup gets to decide.
    /// </summary>
    public override object GetPropertyValue(string property, ref bool find) {
      find = true;
      object v = null;

      switch (property) {//NoTrans
        case "TemplateFile"://NoTrans
          v = this.TemplateFile;
          break;
        default:
          find = false;
          break;
      }

      if (find == false) {
        v = base.GetPropertyValue(property, ref find);
      }

      return v;
    }

    public override bool SetPropertyValue(string property, object value) {
      bool find = true;
      switch (property) {//NoTrans
        case "TemplateFile"://NoTrans
          // A value that is not an FxFile throws InvalidCastException here, while null is accepted
          // and clears the file.
          this.TemplateFile = (FxFile)value;
          break;
        default:
          find = false;
          break;
      }

      if (find == false) {
        find = base.SetPropertyValue(property, value);
      }

      return find;

    }

    /// <summary>
    /// When throwException is false, a base validation error is kept in e, but the duplicate-name
    /// check below replaces it if that check also fails.
    /// </summary>
    public override FxException Validate(bool throwException) {
      FxException e = base.Validate(throwException);
      if (e != null) {
        if (throwException == true)
          throw e;
      }

      FxCollection col = new FxCollection(typeof(SpvTemplate));
      col.AddCondition("Name", FxOperator.Equal, this.Name);//NoTrans
      col.GetObjects();
      // Only the first match is compared. For example, saving a new template named "A" while a
      // stored "A" exists gives a match that does not Equals this object, so
      // strExceptionSameTemplateName results.
      if (col.HaveObjects() == true) {
        if (this.Equals(col.Objects[0]) == false) {
          e = new FxException("!strExceptionSameTemplateName");//NoTrans
          if (throwException == true)
            throw e;
        }
      }

      return e;
    } 
  }
}
