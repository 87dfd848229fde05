/*
 * Shows an "execute action" logic step in the property grid. Every property reads and writes
 * fields of the lpBase record inherited from LogicProcess_Usage. UpdateProperty chooses which of
 * the names in allProps stay browsable according to lpBase.MAction. Both the getter and the setter
 * of Action run UpdateProperty, so the visible set follows the chosen action whenever the grid
 * reads or changes it. ActionMode and SetupMode are two views of the same lpBase.MMode field.
 */
using Extension;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace ScriptEditor
{
    /// <summary>
    /// 执行动作
    /// </summary>
    
    [Serializable]
    [TypeConverter(typeof(PropertySorter))]
    public class LogicProcess_Action : LogicProcess_Usage
    {
        /// <summary>
        /// Names kept visible for ActionType.SetVariable.
        /// </summary>
        readonly List<string> setvarProps = new List<string>() { "ActionVarInfo", "ActionValue" };
        /// <summary>
        /// Names kept visible for ActionType.IncrementalAdjustment. ActionValue and ActionCycle are
        /// not in this list.
        /// </summary>
        readonly List<string> adjProps = new List<string>() { "ThresholdOperate", "Upperlimit", "Lowerlimit", "ActionVarInfo", "ActionStep", "ActionMode" };
        /// <summary>
        /// Every name that UpdateProperty shows or hides. Properties outside this list are never
        /// touched by this class.
        /// </summary>
        readonly List<string> allProps = new List<string>() { "ThresholdOperate", "Upperlimit", "Lowerlimit", "ActionVarInfo", "ActionValue", "ActionCycle", "ActionStep", "ActionMode", "SetupMode" };
        public LogicProcess_Action(ref LogicProcessDataStruct data)
        {
            this.lpBase = data;
            UsageType = data.UsageType;
            // Goes through the Action setter, which writes back the same value, applies the
            // visibility rules, updates the node label and calls
            // ModbusEditor.propertyGrid.Refresh(). ModbusEditor.propertyGrid must therefore be set
            // before this constructor runs.
            Action = data.MAction;
        }
        /// <summary>
        /// Leaves lpBase as the base class initialises it.
        /// </summary>
        public LogicProcess_Action() { }



        [Browsable(true)]
        [GlobalizedCategory("Usage")]
        [PropertyOrder(4)]
        [TypeConverter(typeof(LocalizedEnumConverter))]
        public ActionType Action
        {
            get
            {
                // Recomputes visibility on every read, so a grid that re-reads Action always gets
                // a hidden set that matches the action.
                UpdateProperty();
                return lpBase.MAction;
            }
            set
            {
                lpBase.MAction = value;
                UpdateProperty();
                UpdateNodeLabel();
                // Makes the grid re-read attributes, so properties hidden or shown by
                // UpdateProperty appear or disappear at once.
                ModbusEditor.propertyGrid.Refresh();
            }
        }


        /// <summary>
        /// 变量结构体
        /// </summary>
        [Browsable(true)]
        [GlobalizedCategory("Usage")]
        [PropertyOrder(5)]
        [Editor(typeof(VarSelector), typeof(System.Drawing.Design.UITypeEditor))]
        public VarInfo ActionVarInfo
        {
            get
            {
                // Stored in the inherited DestVarInfo, which other steps also expose under their
                // own names.
                return DestVarInfo;
            }
            set
            {
                DestVarInfo = value;
            }
        }

        [Browsable(true)]
        [GlobalizedCategory("Usage")]
        [PropertyOrder(6)]
        public double ActionValue
        {
            get { return lpBase.TargetValue; }
            set
            {
                // Stores whatever CommonFunctions.SetLpVal returns for the input, passing the
                // target value format fields by reference.
                lpBase.TargetValue = CommonFunctions.SetLpVal(value, ref targetValFormat, ref chackValueFormat);
                UpdateNodeLabel();
            }
        }

        [Browsable(true)]
        [GlobalizedCategory("Usage")]
        [PropertyOrder(7)]
        public int ActionCycle
        {
            get { return lpBase.MCycle; }
            set { lpBase.MCycle = value;
                UpdateNodeLabel();
            }
        }

        

        [Browsable(true)]
        [GlobalizedCategory("Usage")]
        [PropertyOrder(9)]
        public int ActionStep
        {
            get { return lpBase.MStep; }
            set { lpBase.MStep = value; }
        }

        [Browsable(true)]
        [GlobalizedCategory("Usage")]
        [PropertyOrder(11)]
        [TypeConverter(typeof(LocalizedEnumConverter))]
        public AdjustmentType ActionMode
        {
            // Enum.ToObject accepts any int, so a value written by SetupMode reads back here as
            // the AdjustmentType with the same number, even if that number is undefined.
            get { return (AdjustmentType)Enum.ToObject(typeof(AdjustmentType), lpBase.MMode); }
            set { lpBase.MMode = (int)value;
                UpdateNodeLabel();
            }
        }
        [Browsable(true)]
        [GlobalizedCategory("Usage")]
        [PropertyOrder(12)]
        [TypeConverter(typeof(LocalizedEnumConverter))]
        public DateTimeType SetupMode
        {
            get { return (DateTimeType)Enum.ToObject(typeof(DateTimeType), lpBase.MMode); }
            // Overwrites the field that ActionMode reads.
            set { lpBase.MMode = (int)value; }
        }

        [Browsable(true)]
        [GlobalizedCategory("Usage")]
        [PropertyOrder(13)]
        [TypeConverter(typeof(LocalizedEnumConverter))]
        public ThresholdOperateType ThresholdOperate
        {
            get { return lpBase.MThresholdOperate; }
            set { lpBase.MThresholdOperate = value; }
        }

        /// <summary>
        /// DefaultValue only affects how the grid shows and resets this property. It does not set
        /// lpBase.MMax.
        /// </summary>
        [Browsable(true)]
        [DefaultValue(10)]
        [GlobalizedCategory("Usage")]
        [PropertyOrder(14)]
        public int Upperlimit
        {
            get { return lpBase.MMax; }
            set { lpBase.MMax = value; }
        }

        [Browsable(true)]
        [GlobalizedCategory("Usage")]
        [PropertyOrder(15)]
        public int Lowerlimit
        {
            get { return lpBase.MMin; }
            set { lpBase.MMin = value; }
        }
        public override void UpdateProperty()
        {
            base.UpdateProperty();
            // An action value that is not listed below leaves the current visibility unchanged.
            switch (lpBase.MAction)
            {
                case ActionType.NoAction:
                case ActionType.OnOffBackLight:
                    {
                        // These actions need no parameters, so every name in allProps is hidden.
                        PropertyHelper.SetPropertiesBrowsable(this, allProps, false);
                    }
                    break;

                case ActionType.SetVariable:
                    {

                        // Every name in allProps except ActionVarInfo and ActionValue is passed to
                        // the helper with false.
                        PropertyHelper.SetPropertiesBrowsable_except(this, allProps, setvarProps, false);
                    }
                    break;

                case ActionType.IncrementalAdjustment:
                    {
                        // Hides the rest of allProps, keeping the threshold, limits, variable,
                        // step and mode. ActionValue and ActionCycle are hidden.
                        PropertyHelper.SetPropertiesBrowsable_except(this, allProps, adjProps, false);
                    }
                    break;

                case ActionType.SwitchScreen:
                case ActionType.PlayAudio:
                    {
                        // Only ActionValue is excepted from the hidden set for screen switching
                        // and audio.
                        PropertyHelper.SetPropertiesBrowsable_except(this, allProps, "ActionValue", false);
                    }
                    break;
                case ActionType.SetVolume:
                    {
                        // Only the variable stays for volume.
                        PropertyHelper.SetPropertiesBrowsable_except(this, allProps, "ActionVarInfo", false);
                    }
                    break;

                case ActionType.OnOffBuzzer:
                    {
                        // Only the cycle stays for the buzzer.
                        PropertyHelper.SetPropertiesBrowsable_except(this, allProps, "ActionCycle", false);
                    }
                    break;

                case ActionType.SetRTC:
                    {
                        // Only SetupMode stays for the clock, and it reads the shared MMode field.
                        PropertyHelper.SetPropertiesBrowsable_except(this, allProps, "SetupMode", false);
                    }
                    break;
            }
        }

    }
}
