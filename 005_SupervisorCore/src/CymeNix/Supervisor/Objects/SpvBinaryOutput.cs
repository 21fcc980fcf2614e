/*
 * Represents a binary output of a unit, stored in the Outputs table with its unit reference, its
 * number within that unit and an enabled flag. OnClick checks the outputs permission and calls
 * ChangeState. ChangeState finds the unit's client connection and, on a client, checks that the
 * unit allows remote state changes before starting an asynchronous state change. The completion
 * callback, ChangeOutputStateEnded, moves itself onto the framework thread before ending the
 * operation on the unit's connection. GetPropertyValue and SetPropertyValue expose the three
 * stored values by name and defer other names to the base class.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using CymeNix.Framework;
using CymeNix.Framework.Database;
using CymeNix.Framework.UI;
using CymeNix.Supervisor.Security;

namespace CymeNix.Supervisor.Objects
{
    [Serializable]
    [FxAccessPermissions(FxAccessLevel.SystemConfiguration, typeof(FxApplicationConfigurationPermission))]
    [FxClass(TableName = "Outputs", MatrixView = System.Windows.Forms.View.List, MatrixCommands = FxMatrixCommands.None)]
    [FxAccessPermissions(FxAccessLevel.AlarmView)]
    public class SpvBinaryOutput : FxDBObject
    {
        #region Variables

        /// <summary>
        /// Reference to the SpvSingleUnit that owns this output; it is also the key used to look up
        /// the client connection for state changes.
        /// </summary>
        private FxReference unit;
        private int idInUnit;
        private bool enabled;

        /// <summary>
        /// Holds the handle returned by the last BeginChangeOutputState call.
        /// </summary>
        private IAsyncResult changeOutputAsyncOperation;

        #endregion

        #region Serialization

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            info.AddValue("Unit", Unit, typeof(FxReference));
            info.AddValue("IdInUnit", IdInUnit, typeof(int));
            info.AddValue("Enabled", Enabled, typeof(bool));
        }

        public SpvBinaryOutput(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            if (info != null)
            {
                Unit = info.GetValue("Unit", typeof(FxReference)) as FxReference;
                IdInUnit = (int)info.GetValue("IdInUnit", typeof(int));
                Enabled = (bool)info.GetValue("Enabled", typeof(bool));
            }

            AfterSerializeConstructor(info, typeof(SpvBinaryOutput));
        }

        #endregion

        #region Constructors

        public SpvBinaryOutput()
            :
            base()
        {
        }

        #endregion

        #region Properties

        [FxProperty(ReferencedClass = typeof(SpvSingleUnit), NoUI = true, Sort = true)]
        public FxReference Unit
        {
            get { return unit; }
            set 
            {
                if (unit != value)
                {
                    unit = value;
                    SetDirty();
                }
            }
        }

        [FxProperty(NoUI = true, Sort = true)]
        public int IdInUnit
        {
            get { return idInUnit; }
            set 
            {
                if (idInUnit != value)
                {
                    idInUnit = value;
                    SetDirty();
                }
            }
        }

        [FxProperty]
        public bool Enabled
        {
            get { return enabled; }
            set 
            {
                if (enabled != value)
                {
                    enabled = value;
                    SetDirty();
                }
            }
        }

        #endregion

        #region Protected methods

        private void ChangeOutputStateEnded(IAsyncResult result)
        {
            // The callback can arrive on another thread. In that case the method queues itself on
            // the framework thread with the same result and returns, so EndChangeOutputState runs
            // only on the framework thread.
            if (!FxFramework.Client.IsFxThread)
            {
                FxFramework.Client.BeginInvoke(new AsyncCallback(ChangeOutputStateEnded), new object[] { result });

                return;
            }

            // The connection is looked up again from unit; if none is found, the operation is not
            // ended here.
            SpvClientConnection clientConnection = ((SpvClient)FxFramework.Framework).GetUnitConnection(unit);

            if (clientConnection != null)
            {
                clientConnection.EndChangeOutputState(result);
            }
        }

        #endregion

        #region Public methods

        public virtual void ChangeState()
        {
            // When the unit has no connection, nothing happens: no message is shown and no request
            // is sent.
            SpvClientConnection clientConnection = ((SpvClient)FxFramework.Framework).GetUnitConnection(unit);

            if (clientConnection != null)
            {
                bool canContinue = true;

                // The remote permission check runs only on a client, and only when the unit
                // reference resolves to a SpvSingleUnit; otherwise canContinue stays true.
                if (FxFramework.IsClient)
                {
                    SpvSingleUnit spvUnit = (Unit != null) ? Unit.GetFullObject() as SpvSingleUnit : null;
        
                    if (spvUnit != null)
                    {
                        canContinue = clientConnection.IsAllowedRemoteTask(
                            spvUnit, spvUnit.GetConnectionLevel(), SpvAllowedTask.state);

                        // A refusal shows an error box and leaves canContinue false, so no request
                        // is sent.
                        if (!canContinue)
                        {
                            FxFramework.Client.ApplicationMessages.ShowMessageBox("!strMessageRemotePermission", 
                                "!strMessageBoxTitleError",
                                System.Windows.Forms.MessageBoxIcon.Error, System.Windows.Forms.MessageBoxButtons.OK);
                        }
                    }
                }

                if (canContinue)
                {
                    // The workstation name is sent with the request; outside a client it stays
                    // empty.
                    String workstation = String.Empty;

                    if (FxFramework.IsClient && (FxFramework.Client != null))
                    {
                        workstation = FxFramework.Client.WorkstationName;
                    }

                    // This only starts the change; ChangeOutputStateEnded handles its completion.
                    changeOutputAsyncOperation = clientConnection.BeginChangeOutputState(this, workstation, 
                        new AsyncCallback(ChangeOutputStateEnded), null);
                }
            }
        }

        public override void OnClick()
        {
            // Without SpvOutputsPermission, an FxException is thrown and the state is not changed.
            if (FxFramework.Client.Identity.CheckPermission(typeof(SpvOutputsPermission)))
            {
                ChangeState();
            }
            else
            {
                throw new FxException("!strExceptionNotAllowed");
            }
        }

        public override object GetPropertyValue(string property, ref bool find)
        {
            // Known names keep find true; unknown names reset it and fall through to the base
            // class.
            find = true;
            object ret = null;

            switch (property)
            {
                case "Enabled":
                    ret = Enabled;
                    break;
                case "IdInUnit":
                    ret = IdInUnit;
                    break;
                case "Unit":
                    ret = Unit;
                    break;
                default:
                    find = false;
                    break;
            }

            if (!find)
            {
                ret = base.GetPropertyValue(property, ref find);
            }

            return ret;
        }

        public override bool SetPropertyValue(string property, object value)
        {
            // The casts throw for a value of another type; unknown names are passed to the base
            // class.
            bool ret = true;

            switch (property)
            {
                case "Enabled":
                    Enabled = (bool)value;
                    break;
                case "IdInUnit":
                    IdInUnit = (int)value;
                    break;
                case "Unit":
                    Unit = (FxReference)value;
                    break;
                default:
                    ret = false;
                    break;
            }

            if (!ret)
            {
                ret = base.SetPropertyValue(property, value);
            }

            return ret;
        }

        #endregion
    }
}
