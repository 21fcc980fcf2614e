/*
 * Shows one unit of a unit group as a tree node, and resolves everything through the unitGroup
 * reference, whose object is cast to SpvUnitGroupSingleUnit. GetChildren builds the node's
 * children and caches them in Children. They are the group's cameras, binary inputs and binary
 * outputs that belong to this unit, followed by the unit's video tour. NodeDeleted, NodeUpdated
 * and ChildAdded are relayed. The first subscriber hooks the matching source event, later ones
 * only join a list, and removing the last subscriber unhooks the source. The handlers re-raise
 * each event with this node as the record and an FxDBOperation that matches the event.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Generic;

using CymeNix.Framework;
using CymeNix.Framework.UI;
using CymeNix.Supervisor.RecordedVideo;

namespace CymeNix.Supervisor.Objects {
  [FxClass(DBTable = false, ColumnNumber = 2)]
  public class SpvUnitTree : FxObject, IFxNode, IInfoProvider, IFxContextAwareNode {
    FxReference unitGroup;
    ICollection children;
    FxTree tree;
    List<FxRecordUpdatedEventHandler> nodeDeleted;
    List<FxRecordUpdatedEventHandler> nodeUpdated;
    List<FxRecordUpdatedEventHandler> childNodeAdded;
    FxDBObject dbUnit;

    /// <summary>
    /// Only the reference is stored; the referenced object is resolved again by each member that
    /// needs it.
    /// </summary>
    public SpvUnitTree(FxReference unitGroup) {
      this.unitGroup = unitGroup;
    }

    [FxProperty(NoDB = true, NoUI = true)]
    public override Type RealObjectType {
      get { return GetType(); }
    }

    [FxProperty(NoDB = true, NoUI = true)]
    public int ColumnNumber {
      get { return 2; }
    }

    #region IFxNode Members

    /// <summary>
    /// The click is forwarded to the unit's own node, so the unit object has to implement IFxNode
    /// for the cast to succeed.
    /// </summary>
    public void OnClick() {
      ((IFxNode)((SpvUnitGroupSingleUnit)unitGroup.GetObject()).Unit.GetObject()).OnClick();
    }

    public int ImageIndex {
      get { return ((IFxNode)((SpvUnitGroupSingleUnit)unitGroup.GetObject()).Unit.GetObject()).ImageIndex; }
    }

    /// <summary>
    /// forceToRead is ignored: this node always serves as its own full node.
    /// </summary>
    public IFxNode GetFullNode(bool forceToRead) {
      return this;
    }

    /// <summary>
    /// The source event is hooked once, when the list is created, so a second subscriber does not
    /// make Unit_Deleted run twice.
    /// </summary>
    public event FxRecordUpdatedEventHandler NodeDeleted {
      add {
        if (nodeDeleted == null) {
          nodeDeleted = new List<FxRecordUpdatedEventHandler>();
          unitGroup.RecordDeleted += new FxRecordUpdatedEventHandler(Unit_Deleted);
        }
        nodeDeleted.Add(value);
      }
      remove {
        int coubt = nodeDeleted.Count;
        nodeDeleted.Remove(value);
        if (nodeDeleted.Count <= 0) {
          nodeDeleted = null;
          // A freshly created delegate can unhook the earlier one because delegates with the same
          // target and method compare equal.
          unitGroup.RecordDeleted -= new FxRecordUpdatedEventHandler(Unit_Deleted);
        }
      }
    }

    public event FxRecordUpdatedEventHandler NodeUpdated {
      add {
        if (nodeUpdated == null) {
          nodeUpdated = new List<FxRecordUpdatedEventHandler>();
          // Updates are taken from the unit's RecordUpdated, not from the group record's event.
          SpvUnitGroupSingleUnit singleUnit = (SpvUnitGroupSingleUnit)(this.unitGroup.GetObject());
          singleUnit.Unit.RecordUpdated += new FxRecordUpdatedEventHandler(Unit_Updated);
        }
        nodeUpdated.Add(value);
      }
      remove {
        int coubt = this.nodeUpdated.Count;
        nodeUpdated.Remove(value);
        if (this.nodeUpdated.Count <= 0) {
          nodeUpdated = null;
          SpvUnitGroupSingleUnit singleUnit = (SpvUnitGroupSingleUnit)(this.unitGroup.GetObject());
          singleUnit.Unit.RecordUpdated -= new FxRecordUpdatedEventHandler(Unit_Updated);
        }
      }
    }

    public event FxRecordUpdatedEventHandler ChildAdded {
      add {
        if (childNodeAdded == null) {
          childNodeAdded = new List<FxRecordUpdatedEventHandler>();
          // dbUnit is cached so that remove unhooks the same object that add hooked. It is cleared
          // afterwards, so the next first subscriber fetches it again.
          SpvUnitGroupSingleUnit obj = unitGroup.GetObject() as SpvUnitGroupSingleUnit;
          if (dbUnit == null)
            dbUnit = obj.Unit.GetDBObject();
          dbUnit.ChildAdded += new FxRecordUpdatedEventHandler(Unit_ChildAdded);
        }
        childNodeAdded.Add(value);
      }
      remove {
        int count = childNodeAdded.Count;
        childNodeAdded.Remove(value);
        if (childNodeAdded.Count <= 0) {
          childNodeAdded = null;
          if (dbUnit != null) {
            dbUnit.ChildAdded -= new FxRecordUpdatedEventHandler(Unit_ChildAdded);
            dbUnit = null;
          }
        }
      }
    }

    public string Name {
      get { return ((SpvUnitGroupSingleUnit)unitGroup.GetObject()).Unit.GetDBObject().Name; }
    }

    public bool CanCollapse {
      get { return true; }

    }

    /// <summary>
    /// If the tree's "ExpandConnectedOnly" flag is true and the unit is not connected, an empty
    /// list is cached and returned. A tree without the flag always gets the full query.
    /// </summary>
    public ICollection GetChildren() {
      ArrayList objects = new ArrayList();
      bool continueWork = true;
      if (tree != null) {
        if (tree.ExtendedProperties.ContainsKey("ExpandConnectedOnly") == true) {
          if ((bool)tree.ExtendedProperties["ExpandConnectedOnly"] == true) {
            if (((SpvClient)FxFramework.Framework).IsUnitConnected(((SpvUnitGroupSingleUnit)unitGroup.GetObject()).Unit) == false) {
              continueWork = false;
            }
          }
        }
      }
      if (unitGroup == null) {
        children = objects;
        return objects;
      }

      if (continueWork == false) {
        children = objects;
        return objects;
      }
      

      {
        // The value filter selects the Camera column of this group's SpvUnitGroupCamera rows. A
        // camera qualifies only if its Id is among them and its Unit is this unit. Excerpts are
        // built as the unit's CameraType.
        FxValueFilter filter = new FxValueFilter(typeof(SpvUnitGroupCamera), "Camera");//NoTrans
        filter.AddCondition("UnitGroup", FxOperator.Equal, ((SpvUnitGroupSingleUnit)unitGroup.GetObject()).UnitGroup);//NoTrans
        FxCollection collection = new FxCollection(typeof(SpvCamera));
        collection.AddCondition("Id", FxOperator.Equal, filter);
        collection.AddCondition("Unit", FxOperator.Equal, ((SpvUnitGroupSingleUnit)unitGroup.GetObject()).Unit);//NoTrans
        objects.AddRange(collection.GetExcerpts(((SpvSingleUnit)((SpvUnitGroupSingleUnit)unitGroup.GetObject()).Unit.GetExcerpt(typeof(SpvSingleUnit))).CameraType));
      }

      {
        // This uses the same group-and-unit filter as for cameras, applied to binary inputs and
        // returned as the unit's InputType.
        FxValueFilter filter = new FxValueFilter(typeof(SpvUnitGroupBinaryInput), "BinaryInput");//NoTrans
        filter.AddCondition("UnitGroup", FxOperator.Equal, ((SpvUnitGroupSingleUnit)unitGroup.GetObject()).UnitGroup);//NoTrans
        FxCollection collection = new FxCollection(typeof(SpvBinaryInput));
        collection.AddCondition("Id", FxOperator.Equal, filter);
        collection.AddCondition("Unit", FxOperator.Equal, ((SpvUnitGroupSingleUnit)unitGroup.GetObject()).Unit);//NoTrans
        objects.AddRange(collection.GetExcerpts(((SpvSingleUnit)((SpvUnitGroupSingleUnit)unitGroup.GetObject()).Unit.GetExcerpt(typeof(SpvSingleUnit))).InputType));
      }

      {
        // This uses the same filter again, applied to binary outputs and returned as the unit's
        // OutputType.
        FxValueFilter filter = new FxValueFilter(typeof(SpvUnitGroupBinaryOutput), "BinaryOutput");//NoTrans
        filter.AddCondition("UnitGroup", FxOperator.Equal, ((SpvUnitGroupSingleUnit)unitGroup.GetObject()).UnitGroup);//NoTrans
        FxCollection  collection = new FxCollection(typeof(SpvBinaryOutput));
        collection.AddCondition("Id", FxOperator.Equal, filter);
        collection.AddCondition("Unit", FxOperator.Equal, ((SpvUnitGroupSingleUnit)unitGroup.GetObject()).Unit);//NoTrans
        objects.AddRange(collection.GetExcerpts(((SpvSingleUnit)((SpvUnitGroupSingleUnit)unitGroup.GetObject()).Unit.GetExcerpt(typeof(SpvSingleUnit))).OutputType));
      }

      {
        // The tour is added last, and only when the unit has one, so a unit without a tour yields
        // only cameras, inputs and outputs.
        FxReference tour = ((SpvSingleUnit)((SpvUnitGroupSingleUnit)unitGroup.GetObject()).Unit.GetExcerpt(typeof(SpvSingleUnit))).VideoTour;
        if (tour != null) {
          objects.Add((Tour.SpvTour)tour.GetObject());
        }
      }
     
      // Children returns this cached list, which stays null until GetChildren has run once.
      children = objects;
      return objects;
    }

    //Utworzono w celu oszukania serializatora XML
    //informacja o dzieciach potrzebna jest tylko na kliencie
    [FxProperty(NoDB = true, NoUI = true)]
    bool IFxNode.HasChildren {
      // This reports true even when GetChildren would return an empty list.
      get { return true; }
    }

    [FxProperty(NoDB = true, NoUI = true)]
    public ICollection Children {
      get { return children; }
    }

    /// <summary>
    /// This returns -1 for every child and no drag object, so the node supplies neither an insert
    /// position nor drag data.
    /// </summary>
    public int GetChildInsertIndex(IFxNode child, ICollection nodesList) {
      return -1;
    }

    public object GetDragObject() {
      return null;
    }

    #endregion

    #region IInfoProvider Members

    /// <summary>
    /// The info object comes from the unit's full object when it implements IInfoProvider;
    /// otherwise null is returned.
    /// </summary>
    public FxObject GetInfoObject() {
      IInfoProvider obj = ((SpvUnitGroupSingleUnit)this.unitGroup.GetObject()).Unit.GetFullObject() as IInfoProvider;
      if (obj != null) {
        return obj.GetInfoObject();
      }
      return null;
    }

    #endregion

    #region IFxContextAwareNode Members

    public FxTree Tree {
      get { return tree; }
      set {
        if (tree != value) {
          tree = value;
        }
      }
    }

    #endregion

    /// <summary>
    /// The handlers are copied to an array before they are invoked. A handler that unsubscribes can
    /// therefore shrink or null the list without breaking this loop.
    /// </summary>
    private void Unit_ChildAdded(object sender, FxRecordUpdatedEventArgs e) {
      if (childNodeAdded != null) {
        FxRecordUpdatedEventArgs x = new FxRecordUpdatedEventArgs(FxDBOperation.Insert, this);
        FxRecordUpdatedEventHandler[] add = this.childNodeAdded.ToArray();
        for( int i=0; i < add.Length; i++ ) {
          add[i].Invoke(this, x);
        }
      }
    }

    private void Unit_Deleted(object sender, FxRecordUpdatedEventArgs e) {
      if (nodeDeleted != null) {
        FxRecordUpdatedEventArgs x = new FxRecordUpdatedEventArgs(FxDBOperation.Delete, this);
        FxRecordUpdatedEventHandler[] add = this.nodeDeleted.ToArray();
        for (int i = 0; i < add.Length; i++) {
          add[i].Invoke(this, x);
        }
      }
    }

    private void Unit_Updated(object sender, FxRecordUpdatedEventArgs e) {
      if (nodeUpdated != null) {
        FxRecordUpdatedEventArgs x = new FxRecordUpdatedEventArgs(FxDBOperation.Update, this);
        FxRecordUpdatedEventHandler[] add = this.nodeUpdated.ToArray();
        for (int i = 0; i < add.Length; i++) {
          add[i].Invoke(this, x);
        }
      }
    }

  }
}
