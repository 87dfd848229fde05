/*
 * Edits a conditional execution step whose Action decides which action settings the grid shows.
 * Every value lives in the shared lpBase record: the variable in DestVarInfo, the value in
 * TargetValue, the cycle in MCycle, the step in MStep and the setup mode as an integer in MMode.
 * Setting Action stores it, reruns UpdateProperty, rebuilds the node label and refreshes the grid,
 * and reading Action reruns UpdateProperty too, so the visible set follows the stored action.
 */
using Extension;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace ScriptEditor
{
    [Serializable()]
    [TypeConverter(typeof(PropertySorter))]
    public class LogicProcess_ConditionExecute : LogicProcess_exc_scr_condition
    {
        /// <summary>
        /// Properties singled out for SetVariable; allProps lists every action setting the switch
        /// in UpdateProperty can hide.
        /// </summary>
        readonly List<string> setvarProps = new List<string> { "ActionVarInfo", "ActionValue" };
        readonly List<string> allProps = new List<string> { "ActionVarInfo", "ActionValue", "ActionCycle", "ActionStep", "SetupMode" };
        public LogicProcess_ConditionExecute(ref LogicProcessDataStruct data)
        {
            lpBase = data;
            // Assigning through the Action setter runs the visibility update, label rebuild and
            // grid refresh during construction.
            Action = data.MAction2;
        }

        [Browsable(true), GlobalizedCategory("Usage"), PropertyOrder(4), TypeConverter(typeof(LocalizedEnumConverter))]
        public ConditionalExecutionActionType Action
        {
            get 
            {
                UpdateProperty();
                return lpBase.MAction2;
            }
            set 
            { 
                lpBase.MAction2 = value;
                UpdateProperty();
                UpdateNodeLabel();
                ModbusEditor.propertyGrid.Refresh();
            }
        }

        [Browsable(true), GlobalizedCategory("Usage"), PropertyOrder(5), Editor(typeof(VarSelector), typeof(System.Drawing.Design.UITypeEditor))]
        public VarInfo ActionVarInfo
        {
            get { return this.DestVarInfo; }
            set { this.DestVarInfo = value; }
        }

        [Browsable(true), GlobalizedCategory("Usage"), PropertyOrder(6)]
        public double ActionValue
        {
            get { return lpBase.TargetValue; }
            set 
            {
                // The entered number passes through CommonFunctions.SetLpVal before it is stored;
                // targetValFormat and chackValueFormat go by ref, so the call can change them as
                // well.
                lpBase.TargetValue = CommonFunctions.SetLpVal(value, ref targetValFormat, ref chackValueFormat);
                UpdateNodeLabel(); 
            }
        }

        [Browsable(true), GlobalizedCategory("Usage"), PropertyOrder(7)]
        public int ActionCycle
        {
            get { return lpBase.MCycle; }
            set { lpBase.MCycle = value; }
        }
        [Browsable(true), GlobalizedCategory("Usage"), PropertyOrder(9)]
        public int ActionStep
        {
            get { return lpBase.MStep; }
            set { lpBase.MStep = value; }
        }
        [Browsable(true), GlobalizedCategory("Usage"), PropertyOrder(10), TypeConverter(typeof(LocalizedEnumConverter))]
        public DateTimeType SetupMode
        {
            get { return (DateTimeType)Enum.ToObject(typeof(DateTimeType), lpBase.MMode); }
            set { lpBase.MMode = (int)value; }
        }

        /// <summary>
        /// Runs after base.UpdateProperty, so its choices for these names are applied last.
        /// NoAction and OnOffBackLight hide the whole of allProps; every other handled action
        /// passes allProps with false and singles out the setting or settings it uses, e.g.
        /// OnOffBuzzer singles out ActionCycle and SetRTC singles out SetupMode. An action with no
        /// case leaves visibility as base.UpdateProperty left it.
        /// </summary>
        public override void UpdateProperty()
        {
            base.UpdateProperty();
            switch (lpBase.MAction2)
            {
                case ConditionalExecutionActionType.NoAction:
                case ConditionalExecutionActionType.OnOffBackLight:
                    PropertyHelper.SetPropertiesBrowsable(this, allProps, false);
                    break;
                case ConditionalExecutionActionType.SetVariable:
                    PropertyHelper.SetPropertiesBrowsable_except(this, allProps, setvarProps, false);
                    break;
                case ConditionalExecutionActionType.SwitchScreen:
                case ConditionalExecutionActionType.PlayAudio:
                    PropertyHelper.SetPropertiesBrowsable_except(this, allProps, "ActionValue", false);
                    break;
                case ConditionalExecutionActionType.SetVolume:
                    PropertyHelper.SetPropertiesBrowsable_except(this, allProps, "ActionVarInfo", false);
                    break;
                case ConditionalExecutionActionType.OnOffBuzzer:
                    PropertyHelper.SetPropertiesBrowsable_except(this, allProps, "ActionCycle", false);
                    break;
                case ConditionalExecutionActionType.SetRTC:
                    PropertyHelper.SetPropertiesBrowsable_except(this, allProps, "SetupMode", false);
                    break;
            }
        }
    }
}
