/*
 * Holds the settings of one logic-process entry of a script and turns them into three outputs: a
 * localized one-line label for the script tree, variable-binding records for the node host, and a
 * binary record whose size DataSize gives as 36 bytes. UsageType decides which fields each path
 * reads. MAction drives PressButton and ReleaseButton, while MAction2 drives ConditionExecute. The
 * VarInfo property setters and CheckLpVarBind keep the node host's bindings in step, with
 * ModbusEditor.loadingNode choosing between live updates while editing and registration during
 * loading. UpdateVarInfo has to run before Write, since it resolves the bindVarInfo and
 * condVarInfo indices that Write emits and that decide how values are encoded.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using Extension;
using System.Windows.Forms;
using System.IO;
using System.Drawing;
namespace ScriptEditor
{
    [Serializable()]
    public class LogicProcessDataStruct : DataBase
    {
        /// <summary>
        /// Index of the resolved target variable, or -1 while unresolved. UpdateVarInfo sets it and
        /// Write emits it. A non-negative value is what makes the SetVariable and
        /// AssembleInstruction payloads encode their value in the target variable's own format.
        /// </summary>
        public int bindVarInfo = -1;                //動作時綁定的VarInfo
        /// <summary>
        /// Index of the resolved condition variable, or -1 when unresolved. Write emits it first,
        /// and while it stays negative Write puts a zero condition value in place of CondVal.
        /// </summary>
        public int condVarInfo = -1;                //條件用VarInfo，取代ctrlID,varNum
        /// <summary>
        /// Written as the one-byte sub-variable flag. When set, the SetVariable and
        /// AssembleInstruction values are written as a plain 32-bit integer without looking up the
        /// target's format.
        /// </summary>
        public bool bindSubVar_target = false;          //動作目標變數是否為子變數(by VarInfo)
        /// <summary>
        /// When set, CondVal is written as a plain 32-bit integer instead of in the condition
        /// variable's format.
        /// </summary>
        public bool bindSubVar_cond = false;            //條件判斷變數是否為子變數(by VarInfo)
        
        /// <summary>
        /// Stays -1 unless a constructor or the XML sets it. It is passed to the node host with
        /// each binding update, CheckLpVarBind casts it to ushort, and the CondVarName setter tests
        /// it for being non-negative.
        /// </summary>
        public int ID { get; set; } = -1;
        public FunctionType UsageType { get; set; } = FunctionType.BindControl;
        /// <summary>
        /// Written as the screen ID in the binary record, except for SwitchScreen, which uses that
        /// slot for the destination screen instead.
        /// </summary>
        public ushort MScreenID { get; set; } = 0;
        public ushort MControlID { get; set; } = 0;
        public ActionType MAction { get; set; } = ActionType.SetVariable;
        public ConditionalExecutionActionType MAction2 { get; set; } = ConditionalExecutionActionType.SetVariable;
        /// <summary>
        /// A public field so it can be passed by ref to NodeHost.GetVarInfo, Rename and
        /// BindScrVarInfo; assigning it directly skips the node-host notification done by the
        /// TargetVarInfo setter.
        /// </summary>
        public VarInfo mTargetVarInfo = new VarInfo("", 1, 1);   //記錄程式內ctrl的slave和var
        private string mTargetVarName = "";	//ComboBox中的文字
        /// <summary>
        /// Stored as a double and narrowed on write: Int32 for button SetVariable, Int16 for
        /// screen, audio and volume numbers, or the target variable's own format for SetVariable.
        /// For example, 2.9 cast to Int32 becomes 2.
        /// </summary>
        public double TargetValue { get; set; } = 1;
        public VarInfo mCondVarInfo = new VarInfo("", 1, 1);    //記錄程式內ctrl的slave和var
        private string mCondVarName = "";	//ComboBox中的文字
        /// <summary>
        /// With Always, GetConditionLabel returns an empty string and CheckScrBindByVarInfo leaves
        /// the condition variable out of both binding outputs.
        /// </summary>
        public ConditionType CondType { get; set; } = ConditionType.Always;
        /// <summary>
        /// Serves as the comparison value of the condition. AssembleInstruction also uses it as its
        /// constant parameter, and SetVariable writes it as the payload when no target variable was
        /// resolved.
        /// </summary>
        public double CondVal { get; set; } = 1;
        public ScreenConditionType MScreenCondition { get; set; } = ScreenConditionType.AnyScreen;
        /// <summary>
        /// Read only when MScreenCondition is SpecificScreen. With AnyScreen, Write emits -1 in its
        /// place and no screen binding is recorded for SetVariable or ConditionExecute.
        /// </summary>
        public int MSpecificScreen { get; set; } = 0;

        public DisableEnableType MWriteOptimize { get; set; } = DisableEnableType.Disable;
        /// <summary>
        /// Reused by several types: AssembleInstruction reads it as the InstructType and writes it
        /// as a full int, SetVariable and IncrementalAdjustment write it as one byte, and SetRTC
        /// writes it as a UInt16.
        /// </summary>
        public int MMode { get; set; } = 0;
        public int MChannel { get; set; } = 0;
        /// <summary>
        /// Its unit depends on the function: labels show seconds for BindCurve and DataRecord but
        /// steps of 10 ms for FlickerText and EnableBuzzer.
        /// </summary>
        public int MCycle { get; set; } = 1;
        public int MStep { get; set; } = 0;
        public ParameterType MParameterType { get; set; } = ParameterType.Variable;
        /// <summary>
        /// EnableBuzzer uses it as the buzzer control value: the label shows it as an enum name,
        /// and Write stores it as a UInt16 after MCycle.
        /// </summary>
        public int MControl { get; set; } = 0;
        public ThresholdOperateType MThresholdOperate { get; set; } = ThresholdOperateType.StopAtThreshold;
        /// <summary>
        /// MMax and MMin bound IncrementalAdjustment and are written as two Int32 values, with MMin
        /// first.
        /// </summary>
        public int MMax { get; set; } = 100;
        public int MMin { get; set; } = 0;
        public Color MColor { get; set; } = Color.White;
        /// <summary>
        /// MSlaveAddress and MAddress are written only by SetTime, the slave as one byte and the
        /// address as a UInt16.
        /// </summary>
        public int MSlaveAddress { get; set; } = 1;
        public int MAddress { get; set; } = 0;
        public string MTargetLabel { get; set; } = "";

        public int Param_val_1 { get; set; } = 0;
        public int Param_val_2 { get; set; } = 0;
        /// <summary>
        /// Written as the first UInt16 of the BindCurve and DataRecord payloads.
        /// </summary>
        public int Index { get; set; } = 0;
        public LogicProcessDataStruct() { }

        /// <summary>
        /// Fills the members from the XML node through XmlToWidget.
        /// </summary>
        public LogicProcessDataStruct(XmlNode node)
        {
            XmlToWidget(ref node);
        }
        /// <summary>
        /// Only ID is set here; every other member keeps its default.
        /// </summary>
        public LogicProcessDataStruct(ushort id)
        {
            ID = id;
        }

        /// <summary>
        /// Calls Reset on both fields directly rather than through the properties, so no binding
        /// update reaches the node host.
        /// </summary>
        public void ClearVarInfos()
        {
            mTargetVarInfo.Reset();
            mCondVarInfo.Reset();
        }
        public VarInfo TargetVarInfo
        {
            get { return mTargetVarInfo; }
            // Outside loading, a non-empty new value is reported to the node host together with
            // the current one before the field is replaced, so the host still sees the previous
            // binding. While loading, or for an empty value, only the field changes, and
            // CheckLpVarBind handles registration during loading.
            set
            {
                if (!ModbusEditor.loadingNode)
                {
                    if (!value.IsEmpty)
                    {
                        var nodehost = ModbusEditor.scriptTree.nodeHost;
                        nodehost.UpdateLpVarBind(mTargetVarInfo, value, ID);
                    }
                }
                mTargetVarInfo = value;
            }
        }
        public string TargetVarName
        {
            get { return mTargetVarName; }
            // Reports the ComboBox text to the node host whenever no node is loading. During
            // loading it reports only a name that differs from the current one and is not empty.
            set
            {
                if (!ModbusEditor.loadingNode || (mTargetVarName != value && !string.IsNullOrEmpty(value)))
                {
                    ModbusEditor.scriptTree.nodeHost.UpdateLpVarBind(value, ID);
                }
                mTargetVarName = value;
            }
        }
        public VarInfo CondVarInfo
        {
            get { return mCondVarInfo; }
            // Follows the same rule as TargetVarInfo: the old and new condition bindings are
            // reported only outside loading and only for a non-empty value.
            set
            {
                if (!ModbusEditor.loadingNode)
                {
                    if (!value.IsEmpty)
                    {
                        var nodehost = ModbusEditor.scriptTree.nodeHost;
                        nodehost.UpdateLpVarBind(mCondVarInfo, value, ID);
                    }
                }
                mCondVarInfo = value;
            }
        }
        public string CondVarName
        {
            get { return mCondVarName; }
            // Unlike TargetVarName, a changed name is reported during loading even when it is
            // empty, as long as ID is non-negative.
            set
            {
                if (!ModbusEditor.loadingNode || (mCondVarName != value && ID >= 0))
                {
                    ModbusEditor.scriptTree.nodeHost.UpdateLpVarBind(value, ID);
                }
                mCondVarName = value;

            }
        }
        
        /// <summary>
        /// Builds the script-tree label from the localized usage type, then details for that type,
        /// then the condition suffix from GetConditionLabel. For example, SetVariable whose target
        /// prints as v1, with TargetValue 5 and CondType Always, gives the usage name followed by
        /// ", v1=5".
        /// </summary>
        public string GetNodeText()
        {
            string usageType = GetGlobalizeString.GetLocalizedString_enum(UsageType.ToString());
            string condStr = GetConditionLabel();
            // Starts with a comma so each case can append it straight after the usage type.
            string controlStr = $", {GetGlobalizeString.GetLocalizedString_propertyName("Control")}({MScreenID},{MControlID})";
            string varInfoStr = $"({TargetVarInfo.GetVarStr()})";
            switch (UsageType) {
                case FunctionType.BindControl:
                    return usageType + controlStr + "=" + GetGlobalizeString.GetLocalizedString_propertyName("Variable") + $"({TargetVarInfo.GetVarStr()})" + condStr;

                case FunctionType.ShowControl:
                case FunctionType.PlayGIF:
                    return usageType + controlStr + condStr;

                case FunctionType.PressButton:
                case FunctionType.ReleaseButton:
                    // With NoAction the label drops the usage type and control, leaving only the
                    // localized action name and the condition.
                    if (MAction == ActionType.NoAction)
                        return $"{GetGlobalizeString.GetLocalizedString_enum(MAction.ToString())}{condStr}";
                    else
                        return usageType + controlStr + GetActionLabel() + condStr;

                case FunctionType.ConditionExecute:
                    if (MAction2 == ConditionalExecutionActionType.NoAction)
                        return $"{GetGlobalizeString.GetLocalizedString_enum(MAction2.ToString())}{condStr}";
                    else
                        return usageType + GetActionLabel2() + condStr;

                case FunctionType.SwitchScreen:
                    return usageType + condStr;

                case FunctionType.SetVariable:
                    return $"{usageType}, {TargetVarInfo.GetVarStr()}={TargetValue}{condStr}";

                case FunctionType.AssembleInstruction:
                    // AssembleInstruction gets no condition suffix here, since GetInstrutLabel
                    // builds its own condition for jumps.
                    return usageType + GetInstrutLabel();

                case FunctionType.RecordEvent:
                    // Event data shows the target variable in Variable mode and TargetValue
                    // otherwise.
                    string dataStr = MParameterType == ParameterType.Variable ? TargetVarInfo.GetVarStr() : TargetValue.ToString();
                    return $"{usageType}{controlStr} = {GetGlobalizeString.GetLocalizedString_propertyName("Event")}({dataStr})" + condStr;

                case FunctionType.BindCurve:
                    string channelStr = GetGlobalizeString.GetLocalizedString_propertyName("Channel");
                    string cycleStr = GetGlobalizeString.GetLocalizedString_propertyName("Cycle");
                    string varStr = GetGlobalizeString.GetLocalizedString_propertyName("Variable");
                    // The curve label lists the control, the channel, the cycle in seconds and the
                    // bound variable, in that order.
                    string ctrlStr = $"{controlStr}, {channelStr}({MChannel}), {cycleStr}({MCycle}s), {varStr}{varInfoStr}";
                    return usageType + ctrlStr + condStr;

                case FunctionType.SetColor:
                    string colorStr = GetGlobalizeString.GetLocalizedString_propertyName("ColorARGB");
                    return $"{usageType}, {colorStr}({CommonFunctions.ColorToString(MColor)})" + condStr;

                case FunctionType.FlickerText:
                    string cycleString = GetGlobalizeString.GetLocalizedString_propertyName("Cycle");
                    // MCycle counts 10 ms steps here, so a value of 5 prints as 50ms.
                    return $"{usageType}, {cycleString}({MCycle*10}ms)" + condStr;

                case FunctionType.EnableBuzzer:
                    // MControl is turned into an enum value whose name is localized, followed by
                    // the cycle in 10 ms steps.
                    return usageType + ", " + GetGlobalizeString.GetLocalizedString_enum(((BuzzerControlType)Enum.ToObject(typeof(BuzzerModeType), MControl)).ToString()) + ", " + GetGlobalizeString.GetLocalizedString_propertyName("Cycle") +"(" + (MCycle * 10).ToString() + "ms)" + condStr;

                case FunctionType.ConnectKeyboard:
                    return $"{usageType}, {GetGlobalizeString.GetLocalizedString_propertyName("KeyCode")}{varInfoStr}" + condStr;

                case FunctionType.SetTime:
                    return usageType + condStr;

                case FunctionType.DataRecord:
                    string recordCycleString = GetGlobalizeString.GetLocalizedString_propertyName("Cycle");
                    string recordStr = $", {recordCycleString}({MCycle}s), {GetGlobalizeString.GetLocalizedString_propertyName("Variable")}{varInfoStr}";
                    return usageType + controlStr + recordStr + condStr;
            }
            // A function type without a case above gets only its localized usage type, with no
            // condition.
            return usageType;
        }

        /// <summary>
        /// Builds the label for an assembled instruction, with MMode picking the InstructType. A
        /// jump shows the target label and, for the comparison CondTypes, compares the target
        /// variable with the condition variable or CondVal. Any other instruction shows the target
        /// variable and that parameter; a Constant parameter with CondVal 7 ends in " 7]".
        /// </summary>
        public string GetInstrutLabel()
        {
            InstructType actionType = (InstructType)Enum.ToObject(typeof(InstructType), MMode);
            string usageType = GetGlobalizeString.GetLocalizedString_enum(actionType.ToString());
            if (actionType == InstructType.Instruct_JUMP)
            {
                string condStr = $", {GetGlobalizeString.GetLocalizedString_propertyName("Condition")}(" + TargetVarInfo.GetVarStr();
                // The right-hand operand follows MParameterType, not whether CondVarInfo is set.
                string par_cond = (MParameterType == ParameterType.Variable) ? CondVarInfo.GetVarStr() : CondVal.ToString();
                string cond2Str = "";
                // Always, and any CondType not listed, leaves cond2Str empty, so the jump shows no
                // condition.
                switch (CondType) {
                    case ConditionType.Always:
                        break;
                    case ConditionType.Equal:
                    case ConditionType.NotEqual:
                    case ConditionType.LessEqual:
                    case ConditionType.BiggerEqual:
                    case ConditionType.LessThan:
                    case ConditionType.BiggerThan:
                        cond2Str = condStr + " " + GetGlobalizeString.GetLocalizedString_enum(CondType.ToString()) + " " + par_cond + ")";
                        break;
                    case ConditionType.Changed:
                        cond2Str = condStr + " [Changed] " + par_cond + ")";
                        break;
                }
                // MTargetLabel is appended directly after the instruction name with no separator.
                return $", [{usageType}{MTargetLabel}]" + cond2Str;
            }
            else
            {
                string par_data = (MParameterType == ParameterType.Variable) ? CondVarInfo.GetVarStr() : CondVal.ToString();
                return $", [{usageType}{TargetVarInfo.GetVarStr()} {par_data}]";
            }
        }

        /// <summary>
        /// Builds the ", Condition(...)" suffix used by most labels, or an empty string for Always.
        /// For Equal with CondVal 3 it gives the condition variable, the localized Equal text and 3
        /// with no spaces between them, then a closing parenthesis.
        /// </summary>
        public string GetConditionLabel()
        {
            string condStr = $", {GetGlobalizeString.GetLocalizedString_propertyName("Condition")}(" + CondVarInfo.GetVarStr();
            switch (CondType) {
                case ConditionType.Always:
                    return "";
                case ConditionType.Equal:
                case ConditionType.NotEqual:
                case ConditionType.LessEqual:
                case ConditionType.BiggerEqual:
                case ConditionType.LessThan:
                case ConditionType.BiggerThan:
                    condStr += GetGlobalizeString.GetLocalizedString_enum(CondType.ToString()) + CondVal;
                    break;
                case ConditionType.Changed:
                    // Changed has no comparison value, so only the marker is added.
                    condStr += "[Changed]";
                    break;
            }
            condStr += ")";
            return condStr;
        }

        public string GetActionLabel()
        {
            // Action detail for button labels: SetVariable shows target=value, SwitchScreen and
            // PlayAudio show TargetValue, SetVolume shows the target variable, and the remaining
            // actions show only their name.
            string actionStr = ", " + GetGlobalizeString.GetLocalizedString_enum(MAction.ToString());
            switch (MAction) {
                case ActionType.NoAction:
                case ActionType.IncrementalAdjustment:
                case ActionType.OnOffBackLight:
                case ActionType.OnOffBuzzer:
                case ActionType.SetRTC:
                    return actionStr;
                case ActionType.SetVariable:
                    return $"{actionStr}({TargetVarInfo.GetVarStr()}={TargetValue})";

                case ActionType.SwitchScreen:
                case ActionType.PlayAudio:
                    return $"{actionStr}({TargetValue})";
                case ActionType.SetVolume:
                    return $"{actionStr}({TargetVarInfo.GetVarStr()})";
            }

            return actionStr;
        }
        public string GetActionLabel2()
        {
            // Mirrors GetActionLabel for MAction2, which ConditionExecute labels use.
            string actionStr = ", " + GetGlobalizeString.GetLocalizedString_enum(MAction2.ToString());
            switch (MAction2) {
                case ConditionalExecutionActionType.NoAction:
                case ConditionalExecutionActionType.OnOffBackLight:
                case ConditionalExecutionActionType.OnOffBuzzer:
                case ConditionalExecutionActionType.SetRTC:
                    return actionStr;

                case ConditionalExecutionActionType.SetVariable:
                    return $"{actionStr}({TargetVarInfo.GetVarStr()}={TargetValue})";

                case ConditionalExecutionActionType.SwitchScreen:
                case ConditionalExecutionActionType.PlayAudio:
                    return $"{actionStr}({TargetValue})";
                case ConditionalExecutionActionType.SetVolume:
                    return $"{actionStr}({TargetVarInfo.GetVarStr()})";
            }
            return actionStr;
        }

        /// <summary>
        /// Passes a slave-address change to each non-empty VarInfo and leaves empty ones untouched.
        /// </summary>
        public void OnSlaveChanged(ushort oldSlave, ushort newSlave)
        {
            if (!mTargetVarInfo.IsEmpty)
                mTargetVarInfo.ChangeSlave(oldSlave, newSlave);
            if (!mCondVarInfo.IsEmpty)
                mCondVarInfo.ChangeSlave(oldSlave, newSlave);
        }
        /// <summary>
        /// Applies the rename to each non-empty VarInfo field, passing the fields by ref so the
        /// helper acts on them directly.
        /// </summary>
        public void Rename(string oldName,string newName,bool subNode)
        {
            if (!mTargetVarInfo.IsEmpty)
                Rename(ref mTargetVarInfo,oldName, newName, subNode);
            if (!mCondVarInfo.IsEmpty)
                Rename(ref mCondVarInfo, oldName, newName, subNode);
        }
        /// <summary>
        /// With subNode set, a matching SubVarName is renamed first; if it does not match, VarName
        /// is still checked. For example, with SubVarName x and VarName a, renaming a to b with
        /// subNode true changes VarName to b.
        /// </summary>
        protected void Rename(ref VarInfo vi, string oldName, string newName, bool subNode)
        {
            if (subNode && vi.SubVarName == oldName)
                vi.SubVarName = newName;
            else if (vi.VarName == oldName)
                vi.VarName = newName;
        }
        /// <summary>
        /// Collects the screen-related bindings of this entry. dict maps a condition variable to
        /// the targets it drives, and list pairs variables with the screen they belong to. Both
        /// outputs are created anew on each call and each path adds at most one dict entry, so Add
        /// cannot meet a duplicate key. A condition variable is included only when CondType is not
        /// Always.
        /// </summary>
        public void CheckScrBindByVarInfo(out Dictionary<VarInfo, List<VarInfo>> dict, out List<BindScrVarInfo> list)
        {
            //condition & scrs bind
            dict = new Dictionary<VarInfo, List<VarInfo>>();
            list = new List<BindScrVarInfo>();
            switch (UsageType)
            {
                case FunctionType.SetVariable:
                    // SetVariable ties its target to a screen only when a specific screen is
                    // chosen; with AnyScreen list stays empty.
                    if (!mTargetVarInfo.IsEmpty)
                    {
                        //set cond devs
                        if (!mCondVarInfo.IsEmpty && CondType != ConditionType.Always)
                            dict.Add(mCondVarInfo, new List<VarInfo> { mTargetVarInfo });
                        //set devs
                        if (MScreenCondition == ScreenConditionType.SpecificScreen)
                            list.Add(new BindScrVarInfo(ref mTargetVarInfo, MSpecificScreen));
                    }
                    break;
                case FunctionType.ConditionExecute:
                    // Only the actions that write a variable, SetVariable and SetVolume, record
                    // bindings.
                    if ((MAction2 == ConditionalExecutionActionType.SetVariable || MAction2 == ConditionalExecutionActionType.SetVolume) && !mTargetVarInfo.IsEmpty)
                    {
                        //set cond devs
                        if (!mCondVarInfo.IsEmpty && CondType != ConditionType.Always)
                            dict.Add(mCondVarInfo, new List<VarInfo> { mTargetVarInfo });
                        //set devs
                        if (MScreenCondition == ScreenConditionType.SpecificScreen)
                            list.Add(new BindScrVarInfo(ref mTargetVarInfo, MSpecificScreen));
                    }
                    break;
                // BindControl ties the target to the control's screen, and a real condition maps
                // onto that target.
                case FunctionType.BindControl:
                    if (!mTargetVarInfo.IsEmpty)
                        list.Add(new BindScrVarInfo(ref mTargetVarInfo, MScreenID));
                    if (!mCondVarInfo.IsEmpty && CondType != ConditionType.Always)
                        dict.Add(mCondVarInfo, new List<VarInfo> { mTargetVarInfo });
                    break;
                case FunctionType.PressButton:
                case FunctionType.ReleaseButton:
                    // For button actions, a condition goes into list with the button's screen
                    // instead of into dict.
                    if (MAction == ActionType.SetVariable || MAction == ActionType.SetVolume)
                    {
                        if (!mTargetVarInfo.IsEmpty)
                            list.Add(new BindScrVarInfo(ref mTargetVarInfo, MScreenID));
                        if (!mCondVarInfo.IsEmpty && CondType != ConditionType.Always)
                            list.Add(new BindScrVarInfo(ref mCondVarInfo, MScreenID));
                    }
                    else if (MAction == ActionType.IncrementalAdjustment)
                    {
                        if (!mTargetVarInfo.IsEmpty)
                            list.Add(new BindScrVarInfo(ref mTargetVarInfo, MScreenID));
                    }
                    else if (MAction == ActionType.SwitchScreen || MAction == ActionType.PlayAudio || MAction == ActionType.OnOffBackLight || MAction == ActionType.OnOffBuzzer || MAction == ActionType.SetRTC)
                    {
                        if (!mCondVarInfo.IsEmpty && CondType != ConditionType.Always)
                            list.Add(new BindScrVarInfo(ref mCondVarInfo, MScreenID));
                    }
                    break;
                // SwitchScreen records the condition-to-target mapping only when the destination
                // comes from a variable.
                case FunctionType.SwitchScreen:
                    if (MParameterType == ParameterType.Variable && !mTargetVarInfo.IsEmpty && CondType != ConditionType.Always)
                        dict.Add(mCondVarInfo, new List<VarInfo> { mTargetVarInfo });
                    break;
                // The target is bound only in Variable parameter mode, because a constant
                // parameter has no variable to bind.
                case FunctionType.AssembleInstruction:
                case FunctionType.RecordEvent:
                case FunctionType.ConnectKeyboard:
                    if (MParameterType == ParameterType.Variable && !mTargetVarInfo.IsEmpty)
                        list.Add(new BindScrVarInfo(ref mTargetVarInfo, MScreenID));
                    if (!mCondVarInfo.IsEmpty && CondType != ConditionType.Always)
                        list.Add(new BindScrVarInfo(ref mCondVarInfo, MScreenID));
                    break;
                case FunctionType.BindCurve:
                    if (MParameterType == ParameterType.Variable && !mTargetVarInfo.IsEmpty)
                        list.Add(new BindScrVarInfo(ref mTargetVarInfo, MScreenID));
                    if (!mCondVarInfo.IsEmpty && CondType != ConditionType.Always)
                        list.Add(new BindScrVarInfo(ref mCondVarInfo, MScreenID));
                    break;
                // These types have no target variable, so only the condition can bind to the
                // screen.
                case FunctionType.ShowControl:
                case FunctionType.PlayGIF:
                case FunctionType.SetColor:
                case FunctionType.FlickerText:
                    if (!mCondVarInfo.IsEmpty && CondType != ConditionType.Always)
                        list.Add(new BindScrVarInfo(ref mCondVarInfo, MScreenID));
                    break;
                // DataRecord binds its target whatever the parameter type, as BindControl does.
                case FunctionType.DataRecord:
                    if (!mTargetVarInfo.IsEmpty)
                        list.Add(new BindScrVarInfo(ref mTargetVarInfo, MScreenID));
                    if (!mCondVarInfo.IsEmpty && CondType != ConditionType.Always)
                        dict.Add(mCondVarInfo, new List<VarInfo> { mTargetVarInfo });
                    break;
            }
        }
        /// <summary>
        /// Registers both non-empty VarInfo bindings with the node host, but only while a node is
        /// loading, which is when the property setters skip that registration.
        /// </summary>
        public void CheckLpVarBind()
        {
            if (ModbusEditor.loadingNode == true)
            {
                if (!mTargetVarInfo.IsEmpty)
                    ModbusEditor.scriptTree.nodeHost.AddLpVarBind(mTargetVarInfo, (ushort)ID);
                if (!mCondVarInfo.IsEmpty)
                    ModbusEditor.scriptTree.nodeHost.AddLpVarBind(mCondVarInfo, (ushort)ID);
            }
        }
        /// <summary>
        /// Resolves the target and condition variables to indices through NodeHost.GetVarInfo and
        /// adds 4 to offset for each one found, so offset grows by 0, 4 or 8. The second group
        /// resolves only the condition and leaves bindVarInfo as it was. Types not listed change
        /// neither index. Write emits these indices, so this must run first.
        /// </summary>
        public void UpdateVarInfo(ref UInt32 offset)
        {
            switch (UsageType)
            {
                case FunctionType.BindControl:
                case FunctionType.PressButton:
                case FunctionType.ReleaseButton:
                case FunctionType.SwitchScreen:
                case FunctionType.SetVariable:
                case FunctionType.AssembleInstruction:
                case FunctionType.RecordEvent:
                case FunctionType.BindCurve:
                case FunctionType.ConnectKeyboard:
                case FunctionType.DataRecord:
                    bindVarInfo = NodeHost.GetVarInfo(ref mTargetVarInfo, false);
                    if (bindVarInfo >= 0)
                        offset += 4;
                    condVarInfo = NodeHost.GetVarInfo(ref mCondVarInfo, false);
                    if (condVarInfo >= 0)
                        offset += 4;
                    break;
                case FunctionType.ShowControl:
                case FunctionType.PlayGIF:
                case FunctionType.ConditionExecute:
                case FunctionType.SetColor:
                case FunctionType.FlickerText:
                case FunctionType.EnableBuzzer:
                case FunctionType.SetTime:
                    condVarInfo = NodeHost.GetVarInfo(ref mCondVarInfo, false);
                    if (condVarInfo >= 0)
                        offset += 4;
                    break;
            }
        }

        /// <summary>
        /// Fixed record size: the sections Write emits add up to 4+4+4+12+12 = 36 bytes.
        /// </summary>
        public uint DataSize { get { return 36; } }

        /// <summary>
        /// Writes the record in a fixed order: condition index, condition value, a 4-byte
        /// screen-condition block, target index, screen and control IDs, four one-byte fields, and
        /// a 12-byte payload chosen by UsageType. The branches pad with zeros so that later fields
        /// keep their offsets.
        /// </summary>
        public void Write(BinaryWriter bw)
        {
            bw.Write(condVarInfo);                          //4
            // AssembleInstruction and an unresolved condition write a zero value here;
            // AssembleInstruction carries its constant in the payload instead.
            if (UsageType == FunctionType.AssembleInstruction || condVarInfo < 0)
                bw.Write(0);
            else
            {
                if (bindSubVar_cond)
                {
                    bw.Write((Int32)CondVal);
                }
                else
                {
                    {
                        // Encodes the value in the condition variable's own format. Short takes 2
                        // bytes plus 2 of padding so the field stays 4 bytes; for example, CondVal
                        // -3.7 with a signed Short writes Int16 -3 followed by 0.
                        NodeHost.GetBindVarValueFormat(CondVarInfo, out FormatType bindType, out bool signed);
                        switch (bindType)
                        {
                            case FormatType.Short:
                                if (signed) bw.Write((Int16)CondVal); else bw.Write((UInt16)CondVal);
                                bw.Write((UInt16)0);
                                break;
                            case FormatType.Long:
                                if (signed) bw.Write((Int32)CondVal); else bw.Write((UInt32)CondVal);
                                break;
                            case FormatType.Float:
                                bw.Write((float)CondVal);
                                break;
                            case FormatType.String:
                                bw.Write((int)CondVal);
                                break;
                        }
                    }
                }
            }

            if (UsageType == FunctionType.ConditionExecute || UsageType == FunctionType.SwitchScreen)   //2+2
            {
                // AnyScreen is written as -1 and a specific screen as its number, so
                // SpecificScreen with MSpecificScreen 3 writes 3.
                bw.Write(MScreenCondition == ScreenConditionType.AnyScreen ? (Int16)(-1) : (Int16)MSpecificScreen);
                bw.Write((Int16)0);
            }
            else if (UsageType == FunctionType.SetVariable)   //2+2
            {
                bw.Write(MScreenCondition == ScreenConditionType.AnyScreen ? (Int16)(-1) : (Int16)MSpecificScreen);
                // SetVariable puts MMode and the write-optimize flag into the 2 bytes that other
                // types pad.
                bw.Write((byte)MMode);
                bw.Write((byte)MWriteOptimize);
            }
            else if (UsageType == FunctionType.AssembleInstruction)   //2+2
            {
                // AssembleInstruction writes -1 as the screen, the same value AnyScreen produces
                // elsewhere, and keeps only the write-optimize flag.
                bw.Write((Int16)(-1));
                bw.Write((byte)0);
                bw.Write((byte)MWriteOptimize);
            }
            else
                bw.Write((Int32)0);

            // For RecordEvent and SwitchScreen, a Constant parameter writes -1 here even if a
            // target index was resolved.
            if (UsageType == FunctionType.RecordEvent || UsageType == FunctionType.SwitchScreen)
                bw.Write(MParameterType == ParameterType.Variable ? bindVarInfo : -1);
            else
                bw.Write(bindVarInfo);                         //4
            // SwitchScreen uses the screen slot for the destination: -1 means the screen comes
            // from the target variable, otherwise TargetValue is written, so 4 writes 4.
            if (UsageType == FunctionType.SwitchScreen)
                bw.Write((Int16)(MParameterType == ParameterType.Variable ? -1 : TargetValue));
            else
                bw.Write(MScreenID);                           //2
            bw.Write(MControlID);                        //2
            bw.Write((byte)UsageType);                      //1
            // The action byte comes from MAction for buttons and from MAction2 for conditional
            // execution, and is 0 for every other type.
            if (UsageType == FunctionType.PressButton || UsageType == FunctionType.ReleaseButton)
                bw.Write((byte)MAction);
            else if (UsageType == FunctionType.ConditionExecute)
                bw.Write((byte)MAction2);
            else
                bw.Write((byte)0);              //1
            bw.Write((byte)CondType);                       //1
            // One-byte flag that is 1 when the target is a sub-variable.
            bw.Write((byte)(bindSubVar_target ? 1 : 0));    //1
            // The last 12 bytes hold parameters specific to the type, with unused slots written as
            // zero.
            switch (UsageType)
            {
                case FunctionType.BindControl:
                case FunctionType.ShowControl:
                case FunctionType.PlayGIF:
                case FunctionType.SwitchScreen:
                case FunctionType.ConnectKeyboard:
                    bw.Write((Int32)0);
                    bw.Write((Int32)0);
                    bw.Write((Int32)0);
                    break;
                case FunctionType.PressButton:
                case FunctionType.ReleaseButton:
                    switch (MAction)
                    {
                        case ActionType.NoAction:
                            bw.Write((Int32)0);
                            bw.Write((Int32)0);
                            bw.Write((Int32)0);
                            break;
                        case ActionType.SetVariable:
                            bw.Write((Int32)TargetValue);
                            bw.Write((Int32)0);
                            bw.Write((Int32)0);
                            break;
                        // Packs min and max as 4 bytes each, the step as a UInt16, then mode and
                        // threshold behaviour as one byte each: 4+4+2+1+1 = 12.
                        case ActionType.IncrementalAdjustment:
                            bw.Write(MMin);
                            bw.Write(MMax);
                            bw.Write((UInt16)MStep);
                            bw.Write((byte)MMode);
                            bw.Write((byte)MThresholdOperate);
                            break;
                        case ActionType.SwitchScreen:
                        case ActionType.PlayAudio:
                        case ActionType.SetVolume:
                            // The screen, audio or volume number is narrowed to Int16 and padded
                            // to 4 bytes.
                            bw.Write((Int16)TargetValue);
                            bw.Write((Int16)0);
                            bw.Write((Int32)0);
                            bw.Write((Int32)0);
                            break;
                        case ActionType.OnOffBackLight:
                            bw.Write((Int32)0);
                            bw.Write((Int32)0);
                            bw.Write((Int32)0);
                            break;
                        case ActionType.OnOffBuzzer:
                            // Buzzer on/off writes MCycle unscaled as a UInt16.
                            bw.Write((UInt16)MCycle);
                            bw.Write((UInt16)0);
                            bw.Write((Int32)0);
                            bw.Write((Int32)0);
                            break;
                        case ActionType.SetRTC:
                            bw.Write((UInt16)MMode);
                            bw.Write((UInt16)0);
                            bw.Write((Int32)0);
                            bw.Write((Int32)0);
                            break;
                    }
                    break;
                // ConditionExecute uses the same payload layouts as the matching button actions,
                // chosen by MAction2.
                case FunctionType.ConditionExecute:
                    switch (MAction2)
                    {
                        case ConditionalExecutionActionType.NoAction:
                            bw.Write((Int32)0);
                            bw.Write((Int32)0);
                            bw.Write((Int32)0);
                            break;
                        case ConditionalExecutionActionType.SetVariable:
                            bw.Write((Int32)TargetValue);
                            bw.Write((Int32)0);
                            bw.Write((Int32)0);
                            break;
                        case ConditionalExecutionActionType.PlayAudio:
                        case ConditionalExecutionActionType.SwitchScreen:
                        case ConditionalExecutionActionType.SetVolume:
                            bw.Write((Int16)TargetValue);
                            bw.Write((Int16)0);
                            bw.Write((Int32)0);
                            bw.Write((Int32)0);
                            break;
                        case ConditionalExecutionActionType.OnOffBackLight:
                            bw.Write((Int32)0);
                            bw.Write((Int32)0);
                            bw.Write((Int32)0);
                            break;
                        case ConditionalExecutionActionType.OnOffBuzzer:
                            bw.Write((UInt16)MCycle);
                            bw.Write((UInt16)0);
                            bw.Write((Int32)0);
                            bw.Write((Int32)0);
                            break;
                        case ConditionalExecutionActionType.SetRTC:
                            bw.Write((UInt16)MMode);
                            bw.Write((UInt16)0);
                            bw.Write((Int32)0);
                            bw.Write((Int32)0);
                            break;
                    }
                    break;
                case FunctionType.SetVariable:
                    // With a resolved target, TargetValue is written in the target's format.
                    // Without one, CondVal is written as an Int32 instead.
                    if (bindVarInfo >= 0)
                    {
                        if (bindSubVar_target)
                            bw.Write((Int32)TargetValue);
                        else
                        {
                            NodeHost.GetBindVarValueFormat(TargetVarInfo, out FormatType bindType, out bool signed);
                            switch (bindType)
                            {
                                case FormatType.Short:
                                    if (signed) bw.Write((Int16)TargetValue); else bw.Write((UInt16)TargetValue);
                                    bw.Write((UInt16)0);
                                    break;
                                case FormatType.Long:
                                    if (signed) bw.Write((Int32)TargetValue); else bw.Write((UInt32)TargetValue);
                                    break;
                                case FormatType.Float:
                                    bw.Write((float)TargetValue);
                                    break;
                                case FormatType.String:
                                    bw.Write((int)TargetValue);
                                    break;
                            }
                        }
                        bw.Write((Int32)0);
                        bw.Write((Int32)0);
                    }
                    else
                    {
                        bw.Write((Int32)CondVal);
                        bw.Write((Int32)0);
                        bw.Write((Int32)0);
                    }
                    break;
                case FunctionType.AssembleInstruction:
                    // Mode, parameter type and the constant parameter value, 4 bytes each; the
                    // value takes the target variable's format when the target is resolved.
                    bw.Write(MMode);
                    bw.Write((int)MParameterType);
                    // Follows the same format rules as the SetVariable payload, but the value
                    // comes from CondVal rather than TargetValue.
                    if (bindVarInfo >= 0)
                    {
                        if (bindSubVar_target)
                            bw.Write((int)CondVal);
                        else
                        {
                            NodeHost.GetBindVarValueFormat(TargetVarInfo, out FormatType bindType, out bool signed);
                            switch (bindType)
                            {
                                case FormatType.Short:
                                    if (signed) bw.Write((Int16)CondVal); else bw.Write((UInt16)CondVal);
                                    bw.Write((UInt16)0);
                                    break;
                                case FormatType.Long:
                                    if (signed) bw.Write((Int32)CondVal); else bw.Write((UInt32)CondVal);
                                    break;
                                case FormatType.Float:
                                    bw.Write((float)CondVal);
                                    break;
                                case FormatType.String:
                                    bw.Write((int)CondVal);
                                    break;
                            }
                        }
                    }
                    else
                    {
                        bw.Write((Int32)CondVal);
                    }
                    break;
                case FunctionType.RecordEvent:
                    // Writes the constant event value, or -1 when the event data comes from a
                    // variable.
                    bw.Write(MParameterType == ParameterType.Constant ? (int)TargetValue : -1);
                    bw.Write(0);
                    bw.Write(0);
                    break;
                case FunctionType.SetColor:
                    // Writes the chosen color's ARGB bytes, then the four bytes of
                    // Color.Transparent, then an empty int: 4+4+4 = 12.
                    bw.Write(MColor.A);
                    bw.Write(MColor.R);
                    bw.Write(MColor.G);
                    bw.Write(MColor.B);
                    bw.Write(Color.Transparent.A);
                    bw.Write(Color.Transparent.R);
                    bw.Write(Color.Transparent.G);
                    bw.Write(Color.Transparent.B);
                    bw.Write((int)0);
                    break;
                case FunctionType.FlickerText:
                    // Stores the period in milliseconds as MCycle*10, so 5 becomes 50.
                    bw.Write((UInt16)(MCycle * 10));
                    bw.Write((Int16)0);
                    bw.Write((Int32)0);
                    bw.Write((Int32)0);
                    break;
                case FunctionType.EnableBuzzer:
                    // Writes MCycle and MControl as a UInt16 each, then TargetValue as an Int32
                    // and a zero int.
                    bw.Write((UInt16)MCycle);
                    bw.Write((UInt16)MControl);
                    bw.Write((Int32)TargetValue);
                    bw.Write(0);
                    break;
                // Packs address, cycle and slave as UInt16, UInt16 and byte, then pads to 12
                // bytes.
                case FunctionType.SetTime:
                    bw.Write((UInt16)MAddress);
                    bw.Write((UInt16)MCycle);
                    bw.Write((byte)MSlaveAddress);
                    bw.Write((byte)0);
                    bw.Write((Int16)0);
                    bw.Write((Int32)0);
                    break;
                // BindCurve and DataRecord share one layout: Index, MCycle, a channel byte, then
                // padding.
                case FunctionType.BindCurve:
                    bw.Write((UInt16)Index);
                    bw.Write((UInt16)MCycle);
                    bw.Write((byte)MChannel);
                    bw.Write((byte)0);
                    bw.Write((Int16)0);
                    bw.Write((Int32)0);
                    break;
                case FunctionType.DataRecord:
                    bw.Write((UInt16)Index);
                    bw.Write((UInt16)MCycle);
                    bw.Write((byte)MChannel);
                    bw.Write((byte)0);
                    bw.Write((Int16)0);
                    bw.Write((Int32)0);
                    break;
            }
        }
    }
}
