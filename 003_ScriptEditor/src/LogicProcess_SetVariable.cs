/*
 * Edits a set variable step that pairs a target variable in DestVarInfo with a value in
 * TargetValue, plus a write optimization switch and the screen condition settings inherited from
 * LogicProcess_exc_scr_condition. The condition mode is kept as an integer in lpBase.MMode and
 * converted to ExecuteModeType on each read.
 */
using Extension;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace ScriptEditor
{
    [Serializable()]
    [TypeConverter(typeof(PropertySorter))]
    public class LogicProcess_SetVariable : LogicProcess_exc_scr_condition
    {

        public LogicProcess_SetVariable(ref LogicProcessDataStruct data)
        {
            lpBase = data;
            UsageType = data.UsageType;
            // Sets the inherited conditionProperties list to the three condition property names of
            // this step.
            conditionProperties = new List<string> { "ConditionVarInfo", "ConditionValue", "ConditionMode" };
        }

        [Browsable(true), GlobalizedCategory("Usage"), PropertyOrder(6), Editor(typeof(VarSelector), typeof(System.Drawing.Design.UITypeEditor))]
        public VarInfo VariableInfo
        {
            get { return this.DestVarInfo; }
            set { this.DestVarInfo = value; }
        }

        [Browsable(true), GlobalizedCategory("Usage"), PropertyOrder(7)]
        public double Value
        {
            get { return lpBase.TargetValue; }
            set 
            { 
                // SetLpVal also takes targetValFormat and chackValueFormat by ref, so it may
                // change them while producing the stored value.
                lpBase.TargetValue = CommonFunctions.SetLpVal(value, ref targetValFormat, ref chackValueFormat);
                UpdateNodeLabel();
            }
        }

        [Browsable(true), GlobalizedCategory("Usage"), PropertyOrder(8), TypeConverter(typeof(LocalizedEnumConverter))]
        public DisableEnableType WriteOptimize
        {
            get { return lpBase.MWriteOptimize; }
            set { lpBase.MWriteOptimize = value; }
        }

        [Browsable(true), GlobalizedCategory("Condition"), PropertyOrder(4), TypeConverter(typeof(LocalizedEnumConverter))]
        public ExecuteModeType ConditionMode
        {
            get { return (ExecuteModeType)Enum.ToObject(typeof(ExecuteModeType), lpBase.MMode); }
            set { lpBase.MMode = (int)value; }
        }

        

    }
}
