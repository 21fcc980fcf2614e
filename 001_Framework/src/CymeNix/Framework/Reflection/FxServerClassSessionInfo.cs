/*
 * Builds the parameterized OLE DB SQL used to read, insert, update, delete and count persisted
 * objects of one class for one identity, and turns it into OleDbCommand instances on demand. The
 * constructor prepares a query only for an operation the identity's access level allows, and
 * records for each query the ordered properties that fill its positional "?" placeholders. The
 * Get...Command methods start from a cached query, append optional version or filter clauses, and
 * add parameters in that same order, because "?" placeholders bind by position. Filter conditions
 * are translated recursively by GetFilterClause and GetConditionClause, which may also widen the
 * FROM clause with joins. ReadObject copies a reader row into an object and then registers it in
 * the framework cache.
 */
using System;
using System.Collections;
using System.Data.OleDb;
using System.Diagnostics;
using System.Reflection;
using System.Resources;
using System.Web;
using Microsoft.Win32;
using CymeNix.Framework;
using CymeNix.Framework.Reflection;
using CymeNix.Framework.Security;

namespace CymeNix.Framework.Reflection {
    public class FxServerClassSessionInfo : FxClassSessionInfo {
        /// <summary>
        /// Reads the version column of the top table row matched by its key and type columns; stays
        /// null unless the class is a table, delete or update access is granted and the top table
        /// has a version property.
        /// </summary>
        private String selectVersionQuery;
        private String deleteQuery;
        private String insertQuery;
        private String updateQuery;
        /// <summary>
        /// The class's base tables as a single table or a chain of INNER JOINs; built only for
        /// table classes with read access.
        /// </summary>
        private String queryFromClause;
        /// <summary>
        /// Each list holds property infos in the exact order of the "?" placeholders in its query,
        /// so a placeholder added or moved without its matching entry misbinds every later
        /// parameter.
        /// </summary>
        private ArrayList selectVersionParamProperties = new ArrayList();
        private ArrayList deleteParamProperties = new ArrayList();
        private ArrayList insertParamProperties = new ArrayList();
        private ArrayList updateParamProperties = new ArrayList();
        /// <summary>
        /// Properties that ReadObject copies from a reader row; filled only when read access is
        /// granted, so it stays empty otherwise.
        /// </summary>
        private ArrayList selectResultProperties = new ArrayList();

        internal FxServerClassSessionInfo(FxSessionReflector reflector, FxClassInfo classInfo, FxIdentity identity)
            : base(reflector, classInfo, identity) {
            // The Indent here and the Unindent at the end are guarded by the same flag, so the
            // query traces below are nested and the indentation is balanced.
            if (FxFramework.Traces.TraceQueries)
                Trace.Indent();

            FilterClassProperties(false);

            if (classInfo.IsTable) {
                if ((this.AccessLevel & FxAccessLevel.DeleteAccess) == FxAccessLevel.DeleteAccess || (this.AccessLevel & FxAccessLevel.UpdateAccess) == FxAccessLevel.UpdateAccess) {
                    // Without a version column no concurrency check is possible, so no version
                    // query is built.
                    if (classInfo.TopTableInfo.VersionProperty != null) {
                        String command = null;

                        // The WHERE text starts as null and relies on null + string giving just
                        // the string; the null check only keeps a leading " AND " off the first
                        // term. Key fields A and B with type field T give "[A] = ? AND [T] = ? AND
                        // [B] = ?".
                        foreach (FxClassPropertyInfo propertyInfo in classInfo.TopTableInfo.DBFields) {
                            if (!propertyInfo.IsCollection) {
                                if (propertyInfo.IsKey || propertyInfo.IsType) {
                                    if (command != null) {
                                        command += " AND ";
                                    }

                                    command += "[" + propertyInfo.FieldName + "] = ?";
                                    this.selectVersionParamProperties.Add(propertyInfo);
                                }
                            }
                        }

                        this.selectVersionQuery = "SELECT [" + classInfo.TopTableInfo.VersionProperty.FieldName + 
                                                  "] FROM [" + classInfo.TopTableInfo.TableName + "] WHERE " + command;
                        Trace.WriteLineIf(FxFramework.Traces.TraceQueries, this.selectVersionQuery);
                    }
                }
            }

            // Delete matches rows by the key properties in FilterProperties; deleteQuery briefly
            // holds only the WHERE condition and is wrapped into the full statement afterwards.
            if (classInfo.IsTable && ((this.AccessLevel & FxAccessLevel.DeleteAccess) == FxAccessLevel.DeleteAccess)) {
                foreach (FxClassPropertyInfo propertyInfo in this.FilterProperties) {
                    if (propertyInfo.IsKey) {
                        if (this.deleteQuery != null)
                            this.deleteQuery += " AND ";

                        this.deleteQuery += "[" + propertyInfo.FieldName + "] = ?";
                        this.deleteParamProperties.Add(propertyInfo);
                    }
                }

                // With keys A and B on table X this yields "DELETE FROM [X] WHERE [A] = ? AND [B]
                // = ?", and deleteParamProperties holds A then B.
                this.deleteQuery = "DELETE FROM [" + classInfo.TopTableInfo.TableName + "] WHERE " + deleteQuery;
                Trace.WriteLineIf(FxFramework.Traces.TraceQueries, deleteQuery);
            }

            if (classInfo.IsTable && ((this.AccessLevel & FxAccessLevel.AddNewAccess) == FxAccessLevel.AddNewAccess)) {
                String propertiesString = null;
                String valuesString = null;

                // For a class stored in its own table below the top table, the insert starts with
                // the top table's key columns, so the new row carries the same key as the
                // top-level row.
                if (classInfo.TopTableInfo != classInfo) {
                    foreach (FxClassPropertyInfo propertyInfo in classInfo.TopTableInfo.DBFields) {
                        if (!propertyInfo.IsCollection && propertyInfo.IsKey) {
                            if (propertiesString != null) {
                                propertiesString += ", ";
                                valuesString += ", ";
                            }

                            propertiesString += "[" + propertyInfo.FieldName + "]";
                            valuesString += "?";
                            this.insertParamProperties.Add(propertyInfo);
                        }
                    }
                }

                foreach (FxClassPropertyInfo propertyInfo in this.WriteProperties) {
                    if (propertiesString != null) {
                        propertiesString += ", ";
                        valuesString += ", ";
                    }

                    propertiesString += "[" + propertyInfo.FieldName + "]";
                    valuesString += "?";
                    this.insertParamProperties.Add(propertyInfo);
                }

                // The insert targets the class's own table, not the top table; every placeholder
                // pairs with insertParamProperties in order, key columns first.
                this.insertQuery = "INSERT INTO [" + classInfo.TableName + "] (" + propertiesString + ") VALUES (" + valuesString + ")";
                Trace.WriteLineIf(FxFramework.Traces.TraceQueries, this.insertQuery);
            }

            bool haveForceAccessLevelProperties = false;

            // Only when update access is missing are properties marked ForceAccessLevel looked
            // for; any one of them allows an update limited to those properties.
            if (classInfo.IsTable && (this.AccessLevel & FxAccessLevel.UpdateAccess) != FxAccessLevel.UpdateAccess) {
                foreach (FxClassPropertyInfo propertyInfo in this.WriteProperties) {
                    if (propertyInfo.FxPropertyAttribute.ForceAccessLevel) {
                        haveForceAccessLevelProperties = true;
                        break;
                    }
                }
            }

            classInfo.HaveSpecialAccessProperties = haveForceAccessLevelProperties;
            
            // Because && binds tighter than ||, this runs for a table class with update access, or
            // whenever forced properties were found, which already required a table class.
            if (classInfo.IsTable && ((this.AccessLevel & FxAccessLevel.UpdateAccess) == FxAccessLevel.UpdateAccess) || haveForceAccessLevelProperties) {
                String propertiesString = null;
                foreach (FxClassPropertyInfo propertyInfo in this.WriteProperties) {
                    // With forced properties only those go into SET; otherwise every write
                    // property except key and type columns does.
                    if (haveForceAccessLevelProperties && propertyInfo.FxPropertyAttribute.ForceAccessLevel ||
                       !haveForceAccessLevelProperties && !propertyInfo.IsKey && !propertyInfo.IsType) {
                        if (propertiesString != null) {
                            propertiesString += ", ";
                        }

                        propertiesString += "[" + propertyInfo.FieldName + "] = ?";
                        this.updateParamProperties.Add(propertyInfo);
                    }
                }

                // With no SET columns updateQuery stays null and GetUpdateCommand returns null.
                // The WHERE parameters are appended after the SET ones to follow the placeholder
                // order of "SET ... WHERE ...".
                if (this.updateParamProperties.Count > 0) {
                    String keysString = null;

                    foreach (FxClassPropertyInfo propertyInfo in classInfo.TopTableInfo.DBFields) {
                        if (!propertyInfo.IsCollection) {
                            // The type column joins the WHERE only when the class is its own top
                            // table.
                            if (propertyInfo.IsKey || (propertyInfo.IsType && classInfo == classInfo.TopTableInfo)) {
                                if (keysString != null) {
                                    keysString += " AND ";
                                }

                                keysString += "[" + propertyInfo.FieldName + "] = ?";
                                this.updateParamProperties.Add(propertyInfo);
                            }
                        }
                    }

                    // SET columns X and Y with key A give "UPDATE [T] SET [X] = ?, [Y] = ? WHERE
                    // [A] = ?", with parameters in the order X, Y, A.
                    this.updateQuery = "UPDATE [" + classInfo.TableName + "] SET " + propertiesString + " WHERE " + keysString;
                    Trace.WriteLineIf(FxFramework.Traces.TraceQueries, this.updateQuery);
                }
            }

            if ((this.AccessLevel & FxAccessLevel.ReadAccess) == FxAccessLevel.ReadAccess) {
                foreach (FxClassPropertyInfo propertyInfo in this.ReadProperties) {
                    this.selectResultProperties.Add(propertyInfo);
                }

                if (classInfo.IsTable) {
                    // The first base table starts the FROM clause and each later one is joined on
                    // every top-table key column. For tables T, U and V, where V's base table is
                    // U: "[T]", then "[T] INNER JOIN [U] ON ([T].[A] = [U].[A])", then "([T] INNER
                    // JOIN [U] ON (...)) INNER JOIN [V] ON ([T].[A] = [V].[A])".
                    foreach (FxClassInfo baseClassInfo in classInfo.BaseTables) {
                        if (this.queryFromClause == null) {
                            this.queryFromClause = "[" + baseClassInfo.TableName + "]";
                        }
                        else {
                            String condition = null;

                            foreach (FxClassPropertyInfo propertyInfo in classInfo.TopTableInfo.DBFields) {
                                if (!propertyInfo.IsCollection && propertyInfo.IsKey) {
                                    if (condition != null)
                                        condition += " AND ";

                                    condition += "[" + classInfo.TopTableInfo.TableName + "].[" + propertyInfo.FieldName + "] = [" + baseClassInfo.TableName + "].[" + propertyInfo.FieldName + "]";
                                }
                            }

                            // The accumulated clause is parenthesized before the join only when
                            // the table being joined does not derive directly from the top table.
                            if (baseClassInfo.BaseTableInfo != classInfo.TopTableInfo)
                                this.queryFromClause = "(" + queryFromClause + ")";

                            this.queryFromClause += " INNER JOIN [" + baseClassInfo.TableName + "] ON (" + condition + ")";
                        }
                    }

                    Trace.WriteLineIf(FxFramework.Traces.TraceQueries, "SELECT ... FROM " + queryFromClause);
                }
            }

            if (FxFramework.Traces.TraceQueries)
                Trace.Unindent();
        }

        /// <summary>
        /// Keys must come in the order of the key fields in selectVersionParamProperties. A type
        /// column takes the class's type and uses up no key: fields A (key), T (type) and B (key)
        /// with keys {1, 2} bind A=1, T=class type, B=2.
        /// </summary>
        internal OleDbCommand GetSelectVersionCommand(object[] keys) {
            OleDbCommand command = new OleDbCommand(this.selectVersionQuery);
            int i=0;

            foreach (FxClassPropertyInfo propertyInfo in this.selectVersionParamProperties) {
                String parameterName = "@" + propertyInfo.FieldName;
                Object keyValue;

                if (propertyInfo.IsType)
                    keyValue = ClassInfo.ClassType;
                else
                    keyValue = keys[i++];

                command.Parameters.Add(propertyInfo.GetParameterForValue(parameterName, keyValue));
            }

            return command;
        }

        /// <summary>
        /// Keys bind to deleteParamProperties in order. A version condition is appended only to
        /// this command's text, leaving the cached deleteQuery unchanged, and its parameter is
        /// added last to match the trailing placeholder.
        /// </summary>
        internal OleDbCommand GetDeleteCommand(object[] keys, object deletedVersion) {
            OleDbCommand command = new OleDbCommand(this.deleteQuery);
            int i = 0;

            foreach (FxClassPropertyInfo propertyInfo in this.deleteParamProperties) {
                String parameterName = "@" + propertyInfo.FieldName;
                Object keyValue = keys[i++];

                command.Parameters.Add(propertyInfo.GetParameterForValue(parameterName, keyValue));
            }

            if (deletedVersion != null) {
                command.CommandText += " AND [" + ClassInfo.TopTableInfo.VersionProperty.FieldName + "] = ?";
                command.Parameters.Add(ClassInfo.TopTableInfo.VersionProperty.GetParameterForValue("@" + ClassInfo.TopTableInfo.VersionProperty.FieldName, deletedVersion));
            }

            return command;
        }

        /// <summary>
        /// Each property reads its own value from the object; pendingReferences is passed by
        /// reference through every property's GetParameter, so any of them may change it.
        /// </summary>
        internal OleDbCommand GetInsertCommand(FxObject _object, ref bool pendingReferences) {
            OleDbCommand command = new OleDbCommand(this.insertQuery);

            foreach (FxClassPropertyInfo propertyInfo in this.insertParamProperties) {
                command.Parameters.Add(propertyInfo.GetParameter(_object, ref pendingReferences));
            }

            return command;
        }

        /// <summary>
        /// Works like GetInsertCommand, except that a fixed set of reference properties, recognized
        /// by their ToString text, is bound as an Integer DBNull instead of being read from the
        /// object. One parameter is still added per placeholder, so positions stay aligned.
        /// </summary>
        public OleDbCommand GetInsertCommandCloningDB(FxObject _object, ref bool pendingReferences)
        {
            OleDbCommand command = new OleDbCommand(this.insertQuery);

            foreach (FxClassPropertyInfo propertyInfo in this.insertParamProperties)
            {
                if (propertyInfo.ToString() != "SpvSingleUnit.PrimaryAddress (FxReference)"&&
                    propertyInfo.ToString() != "SpvSingleUnit.RecentConfiguration (FxReference)" &&
                    propertyInfo.ToString() != "SpvSingleUnit.Patrol (FxReference)" &&
                    propertyInfo.ToString() != "SpvSingleUnit.VideoTour (FxReference)"&&
                    propertyInfo.ToString() != "SpvSingleUnit.LocalTemperature (FxReference)" &&
                    propertyInfo.ToString() != "SpvSingleUnit.MaxLocalTemperature (FxReference)" &&
                    propertyInfo.ToString() != "SpvPatrol.ScheduleReference (FxReference)"&&
                    propertyInfo.ToString() != "SpvPatrolTraceLog.Patrol (FxReference)" &&
                    propertyInfo.ToString() != "SpvCamera.RecCameraImage (FxReference)" &&
                    propertyInfo.ToString() != "SpvView.MonitorTour (FxReference)"              
                    )
                {
                     command.Parameters.Add(propertyInfo.GetParameter(_object, ref pendingReferences));
                  
                }
                else
                {
                    OleDbParameter parameter = new OleDbParameter("@" + propertyInfo.FieldName, OleDbType.Integer);
                    parameter.Value = DBNull.Value;
                    command.Parameters.Add(parameter);
                }
            }

            return command;
        }

        /// <summary>
        /// Returns null when no update statement was built. The version check uses
        /// ClassInfo.VersionProperty and is applied only when a version value is passed; its
        /// parameter goes after all SET and key parameters, matching the appended " AND ... = ?".
        /// </summary>
        public OleDbCommand GetUpdateCommand(FxObject _object, object updatedVersion, ref bool pendingReferences) {
            OleDbCommand command = null;

            if (this.updateParamProperties.Count > 0) {
                bool useVersion = (updatedVersion != null && ClassInfo.VersionProperty != null);
                String fullUpdateQuery = this.updateQuery;

                if (useVersion)
                    fullUpdateQuery += " AND [" + ClassInfo.VersionProperty.FieldName + "] = ?";
        
                command = new OleDbCommand(fullUpdateQuery);

                foreach (FxClassPropertyInfo propertyInfo in this.updateParamProperties) {
                    command.Parameters.Add(propertyInfo.GetParameter(_object, ref pendingReferences));
                }

                if (useVersion) {
                    OleDbParameter parameter = new OleDbParameter("@UpdatedVersion", OleDbType.Integer);
                    parameter.Value = updatedVersion;
                    command.Parameters.Add(parameter);
                }
            }

            return command;
        }

        /// <summary>
        /// The filter may add joins, so it works on a local copy of the FROM clause and leaves
        /// queryFromClause unchanged. With no usable conditions fullCommandText stays null and adds
        /// nothing to the statement.
        /// </summary>
        internal OleDbCommand GetCountCommand(FxFilter filter) {
            OleDbCommand command = new OleDbCommand();
            String fullFromClause = this.queryFromClause;
            String fullCommandText = null;

            if (filter.Conditions.Count > 0) {
                String filterClause = null;

                filterClause = GetFilterClause(ref fullFromClause, filter, command.Parameters);

                if (filterClause != null && filterClause.Length > 0) {
                    fullCommandText = " WHERE " + filterClause;
                }
            }

            fullCommandText = "SELECT COUNT(*) FROM " + fullFromClause + fullCommandText;
            command.CommandText = fullCommandText;

            return command;
        }

        /// <summary>
        /// Column names come from the returned class's read properties, skipping collections. Key
        /// columns are prefixed with the top table name because joined base tables share them.
        /// </summary>
        internal OleDbCommand GetSelectCommand(FxFilter filter, FxServerClassSessionInfo returnedClassSessionInfo) {
            String selectQueryFieldNames = null;

            // A returned class with no result properties still needs a column in the SELECT, so a
            // constant dummy column stands in.
            if (returnedClassSessionInfo.selectResultProperties.Count == 0)
                selectQueryFieldNames = "0 AS [Dummy]";
            else {
                foreach (FxClassPropertyInfo propertyInfo in returnedClassSessionInfo.ReadProperties) {
                    if (!propertyInfo.IsCollection) {
                        if (selectQueryFieldNames != null) {
                            selectQueryFieldNames += ", ";
                        }

                        if (propertyInfo.IsKey)
                            selectQueryFieldNames += "[" + ClassInfo.TopTableInfo.TableName + "].";

                        selectQueryFieldNames += "[" + propertyInfo.FieldName + "]";
                    }
                }
            }

            // The returned class's session info is used for the FROM clause only when that class
            // has a top table; otherwise this one is used.
            return GetSelectCommand(filter, selectQueryFieldNames, returnedClassSessionInfo.ClassInfo.TopTableInfo != null ? returnedClassSessionInfo : this, true);
        }

        internal OleDbCommand GetSelectDistinctCommand(FxFilter filter, FxClassPropertyInfo property) {
            String selectQueryFieldNames = "DISTINCT ";

            // A key column is qualified only when more than one base table is joined, which is the
            // only case where the name could be ambiguous.
            if (property.IsKey && ClassInfo.BaseTables.Count > 1)
                selectQueryFieldNames += "[" + ClassInfo.TopTableInfo.TableName + "].";

            selectQueryFieldNames += "[" + property.FieldName + "] AS DistinctValue";

            return GetSelectCommand(filter, selectQueryFieldNames, this, false);
        }

        /// <summary>
        /// Returns the SQL for one condition value and adds its parameters to the shared
        /// collection, in the same order as the placeholders it emits. It may also rewrite
        /// fromClause with extra joins.
        /// </summary>
        private String GetConditionClause(ref String fromClause, FxCondition condition, Object conditionValue, OleDbParameterCollection parameters) {
            String conditionClause = null;
            String property = null;
            FxClassPropertyInfo conditionPropertyInfo = condition.PropertyInfo;

            // "FilterAll" becomes an OR across every string filter property of the filtered class.
            // It renames the condition for each property, recurses, and restores the name at the
            // end, so one value adds one parameter per string property.
            if (condition.Property == "FilterAll") {
                bool first = true;
                FxClassSessionInfo sessionInfo = FxFramework.Framework.FrameworkSession.SessionReflector.GetClassSessionInfo(condition.Filter.FilteredClassInfo);

                conditionClause += "(";

                foreach (FxClassPropertyInfo propertyInfo in sessionInfo.FilterProperties) {
                    if (propertyInfo.Type == FxPropertyType.String) {
                        condition.Property = propertyInfo.Property.Name;

                        if (!first)
                            conditionClause += " OR ";

                        first = false;
                        conditionClause += GetConditionClause(ref fromClause, condition, conditionValue, parameters);
                    }
                }

                conditionClause += ")";
                condition.Property = "FilterAll";
                return conditionClause;
            }

            // Without a cached property info, the name is looked up on the filter's class when the
            // filter targets another type, and otherwise through this class's filter properties.
            if (condition.PropertyInfo == null) {
                if (condition.Filter != null && condition.Filter.Type != ClassInfo.ClassType)
                    conditionPropertyInfo = (FxClassPropertyInfo)condition.Filter.FilteredClassInfo.PropertiesByName[condition.Property];
                else
                    conditionPropertyInfo = this.GetFilterProperty(condition.Property);
            }

            // Key columns and value-filter joins need a table prefix. When the declaring class has
            // no table of its own, the filter class's base tables are walked until one shares the
            // declaring class's base table, and that table name is used.
            if (conditionValue is FxValueFilter || conditionPropertyInfo.IsKey) {
                FxClassInfo valueClassInfo = conditionPropertyInfo.DeclaringClassInfo;

                if (!valueClassInfo.IsTable) {
                    FxClassInfo filterClassInfo = condition.Filter.FilteredClassInfo;

                    while (filterClassInfo.BaseTableInfo != valueClassInfo.BaseTableInfo) {
                        filterClassInfo = filterClassInfo.BaseTableInfo;
                    }

                    valueClassInfo = filterClassInfo;
                }

                // Since property starts as null, this sets it to just the table prefix.
                property += "[" + valueClassInfo.TableName + "].";
            }

            property += "[" + conditionPropertyInfo.FieldName + "] ";

            // A value filter joins the filtered class's table on this column, then the nested
            // filter's conditions become this condition's clause, with their parameters added to
            // the same collection. The FROM clause is parenthesized again for every such join.
            if (conditionValue is FxValueFilter) {
                FxValueFilter v = (FxValueFilter)conditionValue;

                fromClause = "(" + fromClause + ") INNER JOIN [" + v.FilteredClassInfo.TableName + "] ON (" + property + "= [" + v.FilteredClassInfo.TableName + "].[" + v.PropertyInfo.FieldName + "])";

                conditionClause = this.GetFilterClause(ref fromClause, v, parameters);
            }
            else {
                Debug.Assert(!(conditionValue is FxFilter));

                conditionClause = property;
                
                // A null, DBNull or empty value with an equal or not-equal operator becomes IS
                // NULL or IS NOT NULL and adds no parameter, so no placeholder is left unfilled.
                // Other operators continue and bind the value as usual.
                if (conditionValue == null || conditionValue is DBNull  || string.IsNullOrEmpty(conditionValue.ToString() ) ) {
                     if (condition.Operator == FxOperator.IsEqualTo || condition.Operator == FxOperator.IsNotEqualTo) {
                        conditionClause += condition.Operator == FxOperator.IsEqualTo ? "IS NULL" : "IS NOT NULL";
                        return conditionClause;
                     }
                
                }
            
                // Contains, StartsWith, EndsWith and Matches all map to LIKE; they differ only in
                // the wildcards added to the parameter below. Matches binds the value unchanged,
                // so any wildcards in it apply as given.
                switch (condition.Operator) {
                    case FxOperator.Contains:
                        conditionClause += "LIKE";
                        break;
                    case FxOperator.IsEqualTo:
                        conditionClause += "=";
                        break;
                    case FxOperator.IsNotEqualTo:
                        conditionClause += "<>";
                        break;
                    case FxOperator.IsGreaterThan:
                        conditionClause += ">";
                        break;
                    case FxOperator.IsGreaterThanOrEqualTo:
                        conditionClause += ">=";
                        break;
                    case FxOperator.IsLessThan:
                        conditionClause += "<";
                        break;
                    case FxOperator.IsLessThanOrEqualTo:
                        conditionClause += "<=";
                        break;
                    case FxOperator.StartsWith:
                        conditionClause += "LIKE";
                        break;
                    case FxOperator.EndsWith:
                        conditionClause += "LIKE";
                        break;
                    case FxOperator.Matches:
                        conditionClause += "LIKE";
                        break;
                }

                // Each branch below adds exactly one parameter, except DateTime equality, which
                // rewrites the clause with three placeholders and adds three parameters.
                conditionClause += " ?";

                switch (condition.Operator) {
                    case FxOperator.StartsWith: {
                            // These casts require a string value. For the value "ab", StartsWith
                            // binds "ab%", EndsWith binds "%ab" and Contains binds "%ab%".
                            parameters.Add(conditionPropertyInfo.GetParameterForValue("@Cond" + condition.Property, ((String)conditionValue) + "%"));
                            break;
                        }
                    case FxOperator.EndsWith: {
                            parameters.Add(conditionPropertyInfo.GetParameterForValue("@Cond" + condition.Property, "%" + ((String)conditionValue)));
                            break;
                        }
                    case FxOperator.Contains: {
                            parameters.Add(conditionPropertyInfo.GetParameterForValue("@Cond" + condition.Property, "%" + ((String)conditionValue) + "%"));
                            break;
                        }
                    default:
                        {
                            // A DateTime equality compares only day, month and year, so any stored
                            // time on the same calendar day matches. The parameters are added as
                            // Day, Month, Year to match the order of the placeholders.
                            if (condition.Operator == FxOperator.IsEqualTo && conditionValue.GetType() == typeof(DateTime)) {
                                DateTime dateTime = (DateTime)conditionValue;

                                parameters.Add("@Cond" + condition.Property, OleDbType.Integer).Value = dateTime.Day;
                                parameters.Add("@Cond" + condition.Property, OleDbType.Integer).Value = dateTime.Month;
                                parameters.Add("@Cond" + condition.Property, OleDbType.Integer).Value = dateTime.Year;

                                conditionClause = "DAY(" + conditionPropertyInfo.FieldName + ") = ? and MONTH(" +
                                                  conditionPropertyInfo.FieldName + ") = ? and YEAR(" + conditionPropertyInfo.FieldName + ") = ?";
                            }
                            else {
                                parameters.Add(conditionPropertyInfo.GetParameterForValue("@Cond" + condition.Property, conditionValue));
                            }
                            break;
                        }
                }
            }

            return conditionClause;
        }

        /// <summary>
        /// Conditions are joined with AND, and a multi-value condition becomes a parenthesized OR
        /// with one term per value. X = 1 and Y in {2, 3} give "[X] = ? AND ([Y] = ? OR [Y] = ?)"
        /// with parameters 1, 2, 3.
        /// </summary>
        private String GetFilterClause(ref String fromClause, FxFilter filter, OleDbParameterCollection parameters) {
            String filterClause = null;

            foreach (FxCondition condition in filter.Conditions) {
                // A condition without a filter is permanently assigned this one, because
                // GetConditionClause reads its filter's type and class info.
                if (condition.Filter == null)
                    condition.Filter = filter;

                if (filterClause != null)
                    filterClause += " AND ";

                if (condition.MultipleValue) {
                    bool first = true;

                    filterClause += "(";

                    // A multi-value condition must hold an IList; an empty list yields "()".
                    IList conditionValues = (IList)condition.Value;

                    foreach (Object conditionValue in conditionValues) {
                        if (first)
                            first = false;
                        else
                            filterClause += " OR ";

                        filterClause += GetConditionClause(ref fromClause, condition, conditionValue, parameters);
                    }

                    filterClause += ")";
                }
                else {
                    filterClause += GetConditionClause(ref fromClause, condition, condition.Value, parameters);
                }
            }

            return filterClause;
        }

        internal OleDbCommand GetSelectCommand(FxFilter filter, String selectQueryFieldNames, FxServerClassSessionInfo returnedClassSessionInfo, bool sort) {
            OleDbCommand command = new OleDbCommand();
            // The FROM clause comes from the returned class's session info when that class is a
            // subclass of this one, and from this one otherwise.
            FxServerClassSessionInfo queryClassSessionInfo = returnedClassSessionInfo.ClassInfo.ClassType.IsSubclassOf(ClassInfo.ClassType) ? returnedClassSessionInfo : this;
            
            String fullFromClause = queryClassSessionInfo.queryFromClause;
            string fullCommandText = null;
            
            if (filter.Conditions.Count > 0) {
                String filterClause = null;
                
                filterClause = GetFilterClause(ref fullFromClause, filter, command.Parameters);

                if (filterClause != null && filterClause.Length > 0) {
                    fullCommandText = " WHERE " + filterClause;
                }
            }

            fullCommandText = "SELECT " + selectQueryFieldNames + 
                              " FROM " + fullFromClause + fullCommandText;

            // Sorting uses this class's sort properties, all ascending, with key columns qualified
            // by the top table name as in the field list.
            if (sort && ClassInfo.SortProperties != null && ClassInfo.SortProperties.Count > 0) {
                String orderQuery = null;

                foreach (FxClassPropertyInfo propertyInfo in ClassInfo.SortProperties) {
                    if (orderQuery != null) {
                        orderQuery += ", ";
                    }

                    if (propertyInfo.IsKey)
                        orderQuery += "[" + ClassInfo.TopTableInfo.TableName + "].[" + propertyInfo.FieldName + "] ASC";
                    else
                        orderQuery += "[" + propertyInfo.FieldName + "] ASC";
                }

                fullCommandText += " ORDER BY " + orderQuery;
            }

            command.CommandText = fullCommandText;

            return command;
        }

        /// <summary>
        /// When the filter targets another type, rows are deleted whose Id is among the distinct
        /// Ids selected through the filtered class's session info. The inner command is disposed
        /// once its text has been taken.
        /// </summary>
        internal OleDbCommand GetDeleteCommand(FxFilter filter) {
            OleDbCommand command = new OleDbCommand();
            String fullCommandText = null;

            if (ClassInfo.ClassType != filter.Type) {
                FxServerClassSessionInfo sessionInfo = FxFramework.Framework.FrameworkSession.SessionReflector.GetClassSessionInfo(filter.FilteredClassInfo);
                String selectQueryFieldNames = "DISTINCT ";

                selectQueryFieldNames += "[" + sessionInfo.ClassInfo.TableName + "].";
                selectQueryFieldNames += "[" + ClassInfo.IdProperty.FieldName + "] AS DistinctValue";

                String selectQuery = "";

                using (OleDbCommand filterCommand = sessionInfo.GetSelectCommand(filter, selectQueryFieldNames, sessionInfo, false)) {
                    selectQuery = filterCommand.CommandText;
                }

                String fullFromClause = queryFromClause;

                if (filter.Conditions.Count > 0) {
                    String filterClause = null;

                    filterClause = GetFilterClause(ref fullFromClause, filter, command.Parameters);

                    if (filterClause != null && filterClause.Length > 0) {
                        fullCommandText = " WHERE " + filterClause;
                    }
                }

                fullCommandText = "DELETE * FROM " + fullFromClause +
                                  " WHERE " + ClassInfo.IdProperty.FieldName + " IN (" + selectQuery + ")";
                command.CommandText = fullCommandText;
            }
            else {
                // When the filter targets this class, the filter clause and any joins it adds are
                // applied directly to the DELETE.
                String fullFromClause = queryFromClause;

                if (filter.Conditions.Count > 0) {
                    String filterClause = null;

                    filterClause = GetFilterClause(ref fullFromClause, filter, command.Parameters);

                    if (filterClause != null && filterClause.Length > 0) {
                        fullCommandText = " WHERE " + filterClause;
                    }
                }

                fullCommandText = "DELETE FROM " + fullFromClause + fullCommandText;
                command.CommandText = fullCommandText;
            }

            return command;
        }

        /// <summary>
        /// Copies each result property from the current reader row into the object; collections are
        /// not read from the row but initialized instead.
        /// </summary>
        internal void ReadObject(FxObject _object, OleDbDataReader reader)
        {
            foreach (FxClassPropertyInfo propertyInfo in this.selectResultProperties)
            {
                if (propertyInfo.Type != FxPropertyType.FxCollection)
                {
                    PropertyInfo encryptedPropertyInfo = null;
                    // An encrypted property gets its raw bytes through a companion property named
                    // after the field plus "Encrypted"; "as byte[]" yields null for a value that
                    // is not a byte array. Without that companion property, the field is read like
                    // any other.
                    if (propertyInfo.FxPropertyAttribute.Encrypted)
                    {
                        String encryptedPropertyName = propertyInfo.FieldName + "Encrypted";
                        encryptedPropertyInfo = this.ClassInfo.ClassType.GetProperty(encryptedPropertyName);

                        if (encryptedPropertyInfo != null)
                        {
                            encryptedPropertyInfo.SetValue(_object, reader[propertyInfo.FieldName] as byte[], null);
                        }
                    }
                    if (encryptedPropertyInfo == null)
                    {
                        object readerValue = null;

                        // Reading a field is tried up to 10 times, with a trace and a sleep after
                        // each failure. If every attempt throws, readerValue stays null and null
                        // is passed to SetDBValue.
                        for (int i = 0; i < 10; i++)
                        {
                            try
                            {
                                readerValue = reader[propertyInfo.FieldName];
                                break;
                            }
                            catch
                            {
                                Trace.WriteLine("Problems reading field " + propertyInfo.FieldName + " from database: " + _object.ToString());
                                FxFramework.SleepCurrentThread();
                            }
                        }

                        propertyInfo.SetDBValue(_object, readerValue);
                    }
                }
                else
                {
                    propertyInfo.InitProperty(_object);
                }
            }

            // AfterRead runs before DiscardChanges, so edits made by the read hooks are also
            // discarded and the object starts unchanged before it is locked and cached.
            _object.InitializeFxFileProperties();
            _object.AfterRead();
            _object.DiscardChanges();
            _object.LockObject();
            FxFramework.Framework.FrameworkCache.AddFxObject(_object);
        }

    }
}
