/*
 * Edits one instruction step whose type, stored as an integer in lpBase.MMode, decides which
 * settings the grid shows. MOV and the ADD, SUB, AND, OR, MUL and DIV instructions use a target
 * variable plus an operand that is either the constant in CondVal or the variable in CondVarInfo,
 * picked by ParameterType; JUMP uses a target label and an execution condition over DestVarInfo
 * and that same operand. Setting Instruct, ParameterType or ExecutionCondition stores it, reruns
 * UpdateProperty, rebuilds the node label and refreshes the grid, and reading any of them reruns
 * UpdateProperty too.
 */
using Extension;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace ScriptEditor
{
    [Serializable()]
    [TypeConverter(typeof(PropertySorter))]
    public class LogicProcess_Instruct : LogicProcess_Usage
    {
        /// <summary>
        /// Operand inputs; for MOV and the ADD to DIV group, ParameterType decides how these two
        /// are split.
        /// </summary>
        readonly List<string> parProps = new List<string> { "ParameterVarInfo", "ParameterValue" };
        /// <summary>
        /// Every name the instruction switch can hide; the first call in each case passes all of
        /// these with false and singles out the instruction's own list.
        /// </summary>
        readonly List<string> allProps = new List<string> {  "Variable", "ParameterVarInfo", "ParameterValue", "WriteOptimize", 
            "TargetLable" , "ExecutionCondition","ConditionVarInfo","ConditionParameterVarInfo","ConditionParameterValue"};

        readonly List<string> comProps = new List<string> { "Variable", "ParameterValue" };
        readonly List<string> movList = new List<string> { "Variable", "ParameterValue", "WriteOptimize" };
        readonly List<string> jumpList = new List<string> { "TargetLable", "ExecutionCondition" };


        /// <summary>
        /// jump_cond_allList and jumpVarProperties hold the same three names; the first is used to
        /// hide all of them or single out ConditionVarInfo, the second for the comparison
        /// conditions.
        /// </summary>
        readonly List<string> jump_cond_allList = new List<string> { "ConditionVarInfo", "ConditionParameterVarInfo", "ConditionParameterValue" };
        readonly List<string> jumpVarProperties = new List<string> { "ConditionVarInfo", "ConditionParameterVarInfo", "ConditionParameterValue" };

        public LogicProcess_Instruct(ref LogicProcessDataStruct data)
        {
            lpBase = data;
            // Assigning through the Instruct setter runs the visibility update, label rebuild and
            // grid refresh during construction.
            Instruct = (InstructType)Enum.ToObject(typeof(InstructType), lpBase.MMode);
        }

        [Browsable(true), GlobalizedCategory("Usage"), PropertyOrder(5), TypeConverter(typeof(LocalizedEnumConverter))]
        public InstructType Instruct
        {
            get
            {
                UpdateProperty();
                return (InstructType)Enum.ToObject(typeof(InstructType), lpBase.MMode);
            }
            set
            {
                lpBase.MMode = (int)value;
                UpdateProperty();
                UpdateNodeLabel();
                ModbusEditor.propertyGrid.Refresh();
            }
        }

        /// <summary>
        /// Starts hidden; it is named in jumpList, which the JUMP case singles out.
        /// </summary>
        [Browsable(false), GlobalizedCategory("Usage"), PropertyOrder(6)]
        public string TargetLable
        {
            get { return lpBase.MTargetLabel; }
            set { lpBase.MTargetLabel = value; UpdateNodeLabel(); }
        }

        [Browsable(true), GlobalizedCategory("Usage"), PropertyOrder(7), Editor(typeof(VarSelector), typeof(System.Drawing.Design.UITypeEditor))]
        public VarInfo Variable
        {
            get { return this.DestVarInfo; }
            set { this.DestVarInfo = value; }
        }

        /// <summary>
        /// Selects whether the operand is the constant in CondVal or the variable in CondVarInfo;
        /// UpdateProperty reads it for MOV, the ADD to DIV group and the JUMP comparisons.
        /// </summary>
        [Browsable(true), GlobalizedCategory("Usage"), PropertyOrder(9), TypeConverter(typeof(LocalizedEnumConverter))]
        public ParameterType ParameterType
        {
            get
            {
                UpdateProperty();
                return lpBase.MParameterType;
            }
            set
            {
                lpBase.MParameterType = value;
                UpdateProperty();
                UpdateNodeLabel();
                ModbusEditor.propertyGrid.Refresh();
            }
        }

        [Browsable(true), GlobalizedCategory("Usage"), PropertyOrder(10), Editor(typeof(VarSelector), typeof(System.Drawing.Design.UITypeEditor))]
        public VarInfo ParameterVarInfo
        {
            // Shares CondVarInfo with ConditionParameterVarInfo, so editing one changes both.
            get { return this.CondVarInfo; }
            set { this.CondVarInfo = value; }
        }

        [Browsable(true), GlobalizedCategory("Usage"), PropertyOrder(11)]
        public double ParameterValue
        {
            // ParameterValue and ConditionParameterValue both read and write lpBase.CondVal, so
            // one stored operand serves MOV, the ADD to DIV group and JUMP.
            get { return lpBase.CondVal; }
            set 
            { 
                // SetLpVal receives condValFormat and chackValueFormat by ref, so the call can
                // update them along with producing the stored value.
                lpBase.CondVal = CommonFunctions.SetLpVal(value, ref condValFormat, ref chackValueFormat); 
                UpdateNodeLabel();
            }
        }

        [Browsable(true), GlobalizedCategory("Usage"), PropertyOrder(12), TypeConverter(typeof(LocalizedEnumConverter))]
        public DisableEnableType WriteOptimize
        {
            get { return lpBase.MWriteOptimize; }
            set { lpBase.MWriteOptimize = value; }
        }

        /// <summary>
        /// Only the JUMP case of UpdateProperty reads CondType; for other instructions the
        /// condition settings fall among the allProps names their case passes with false.
        /// </summary>
        [Browsable(true), GlobalizedCategory("Condition"), PropertyOrder(1), TypeConverter(typeof(LocalizedEnumConverter))]
        public ConditionType ExecutionCondition
        {
            get 
            {
                UpdateProperty();
                return lpBase.CondType;
            }
            set 
            { 
                lpBase.CondType = value;
                UpdateProperty();
                UpdateNodeLabel();
                ModbusEditor.propertyGrid.Refresh();

            }
        }

        [Browsable(true), GlobalizedCategory("Condition"), PropertyOrder(2), Editor(typeof(VarSelector), typeof(System.Drawing.Design.UITypeEditor))]
        public VarInfo ConditionVarInfo
        {
            // The watched variable is the step's target, as the JUMP label shows it; the compared
            // operand keeps CondVarInfo.
            get { return this.DestVarInfo; }
            set { this.DestVarInfo = value; }
        }

        [Browsable(true), GlobalizedCategory("Condition"), PropertyOrder(10), Editor(typeof(VarSelector), typeof(System.Drawing.Design.UITypeEditor))]
        public VarInfo ConditionParameterVarInfo
        {
            // Same stored variable as ParameterVarInfo.
            get { return this.CondVarInfo; }
            set { this.CondVarInfo = value; }
        }


        [Browsable(true), GlobalizedCategory("Condition"), PropertyOrder(11)]
        public double ConditionParameterValue
        {
            get { return lpBase.CondVal; }
            set 
            { 
                lpBase.CondVal = CommonFunctions.SetLpVal(value, ref condValFormat, ref chackValueFormat); UpdateNodeLabel();
            }
        }

        /// <summary>
        /// Runs after base.UpdateProperty, so these choices are applied last for the listed names.
        /// Each case first passes allProps with false and singles out the instruction's own list,
        /// then refines: MOV and the ADD to DIV group pass parProps singling out ParameterValue,
        /// with false when MParameterType is its zero value and true otherwise.
        /// </summary>
        public override void UpdateProperty()
        {
            base.UpdateProperty();
            switch ((InstructType)Enum.ToObject(typeof(InstructType), lpBase.MMode))
            {
                case InstructType.Instruct_JUMP:
                    PropertyHelper.SetPropertiesBrowsable_except(this, allProps, jumpList, false);
                    // For JUMP the condition type decides the condition fields: Always hides all
                    // three, Changed singles out ConditionVarInfo, and the six comparisons pass
                    // true and single out ConditionParameterVarInfo for Constant or
                    // ConditionParameterValue otherwise. A condition type with no case keeps the
                    // visibility set before.
                    switch (lpBase.CondType)
                    {
                        case ConditionType.Always:
                            PropertyHelper.SetPropertiesBrowsable(this, jump_cond_allList, false);
                            break;
                        case ConditionType.Changed:
                            PropertyHelper.SetPropertiesBrowsable_except(this, jump_cond_allList, "ConditionVarInfo", false);
                            break;
                        case ConditionType.Equal:
                        case ConditionType.NotEqual:
                        case ConditionType.LessEqual:
                        case ConditionType.BiggerEqual:
                        case ConditionType.LessThan:
                        case ConditionType.BiggerThan:
                            if (lpBase.MParameterType == ParameterType.Constant)
                                PropertyHelper.SetPropertiesBrowsable_except(this, jumpVarProperties, "ConditionParameterVarInfo", true);
                            else
                                PropertyHelper.SetPropertiesBrowsable_except(this, jumpVarProperties, "ConditionParameterValue", true);
                            break;
                    }
                    break;

                case InstructType.Instruct_MOV:
                    PropertyHelper.SetPropertiesBrowsable_except(this, allProps, movList, false);
                    PropertyHelper.SetPropertiesBrowsable_except(this, parProps, "ParameterValue", lpBase.MParameterType == 0 ? false : true);

                    break;
                case InstructType.Instruct_ADD:
                case InstructType.Instruct_SUB:
                case InstructType.Instruct_AND:
                case InstructType.Instruct_OR:
                case InstructType.Instruct_MUL:
                case InstructType.Instruct_DIV:
                    PropertyHelper.SetPropertiesBrowsable_except(this, allProps, comProps, false);
                    PropertyHelper.SetPropertiesBrowsable_except(this, parProps, "ParameterValue", lpBase.MParameterType == 0 ? false : true);

                    break;
                // Instructions without a case leave visibility as base.UpdateProperty set it.
                default:
                    break;
            }
        }

    }

}
