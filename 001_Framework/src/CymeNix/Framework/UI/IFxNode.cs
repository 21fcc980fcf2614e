/*
 * Contract for a tree node. HasChildren, together with Children or GetChildren, supplies the child
 * list, and GetFullNode takes a forceToRead flag and returns an IFxNode. GetChildInsertIndex picks
 * a position for a child within a given list, and the ChildAdded, NodeUpdated and NodeDeleted
 * events report changes.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace CymeNix.Framework.UI
{
    public interface IFxNode
    {
        int ColumnNumber { get; }
        int ImageIndex { get; }
        string Name { get; }
        bool CanCollapse { get; }
        IFxNode GetFullNode(bool forceToRead);
        ICollection Children { get; }
        bool HasChildren { get; }
        ICollection GetChildren();
        Type RealObjectType { get; }
        event FxRecordUpdatedEventHandler ChildAdded;
        event FxRecordUpdatedEventHandler NodeUpdated;
        event FxRecordUpdatedEventHandler NodeDeleted;
        void OnClick();
        int GetChildInsertIndex(IFxNode child, ICollection nodesList);
        object GetDragObject();
    }
}
