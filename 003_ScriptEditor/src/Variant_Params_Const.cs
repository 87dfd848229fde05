namespace ScriptEditor
{
    #region Enum

    /// <summary>
    /// The protocol type
    /// </summary>
    public enum ProtocolType
    {
        ModbusSlave = 0,
        ModbusPoll = 1
    }

    /// <summary>
    /// Variable Node Type
    /// </summary>
    public enum VariableNodeType
    {
        Coils = 0,
        DiscreteInputs = 1,
        HoldingRegister = 2,
        InputRegister = 3,
        MemoryVariable = 4,
        SystemVariable = 5,
    }

    /// <summary>
    /// Values match VariableNodeType's register kinds (0-3), so a value cast between the two enums
    /// keeps its meaning; renumbering either breaks that.
    /// </summary>
    public enum VariableNodeType2
    {
        Coils = 0,
        DiscreteInputs = 1,
        HoldingRegister = 2,
        InputRegister = 3,
    }

    /// <summary>
    /// Starts at 4 to line up with MemoryVariable and SystemVariable in VariableNodeType; a 0-based
    /// numbering here would collide with Coils and DiscreteInputs after a cast.
    /// </summary>
    public enum VariableNodeType1
    {
        MemoryVariable = 4,
        SystemVariable = 5
    }

    /// <summary>
    /// The tree node type
    /// </summary>
    public enum MBTreeNodeType
    {
        /// <summary>
        /// Members are numbered explicitly because the numbers may be stored or compared elsewhere;
        /// add new kinds at the end instead of reordering.
        /// </summary>
        VarRootNode = 0,
        VarLocalRootNode = 1,
        VarPortNode = 2,
        VarSlaveNode = 3,
        VarNode = 4,
        SubVarNode = 5,
        LPRootNode = 6,
        LPNode = 7
    }

    /// <summary>
    /// The variant or command type
    /// </summary>
    public enum SystemVariantType
    {
        Baudrate = 0,
        Backlight = 1,
        BuzzerSwitch = 2,
        CommunicationError = 3,
        CurrentLayerID = 4,
        RunTime = 5,
        Year = 6,
        Month = 7,
        Day = 8,
        Hour = 9,
        Minute = 10,
        Second = 11,
        Week = 12,
        SelectLanguage = 13,
    }
    /// <summary>
    /// The command type
    /// </summary>
    public enum FunctionType
    {
        BindControl = 0,
        ShowControl = 1,
        PlayGIF = 2,
        PressButton = 3,
        ReleaseButton = 4,
        ConditionExecute = 5,
        SwitchScreen = 6,
        SetVariable = 7,
        AssembleInstruction = 8,
        RecordEvent = 9,
        BindCurve = 10,
        SetColor = 11,
        FlickerText = 12,
        EnableBuzzer = 13,
        ConnectKeyboard = 14,
        SetTime = 15,
        DataRecord = 16,
    }

    /// <summary>
    /// The action type in conditional execution 
    /// </summary>
    public enum ActionType
    {
        NoAction = 0,
        SetVariable = 1,
        IncrementalAdjustment = 2,
        SwitchScreen = 3,
        PlayAudio = 4,
        SetVolume = 5,
        OnOffBackLight = 6,
        OnOffBuzzer = 7,
        SetRTC = 8
    }

    /// <summary>
    /// Same numbers as ActionType minus IncrementalAdjustment, so value 2 is deliberately absent;
    /// casts between the two enums depend on the gaps staying put.
    /// </summary>
    public enum ConditionalExecutionActionType
    {
        NoAction = 0,
        SetVariable = 1,
        /// <summary>
        /// Numbered 3, not 2, to keep the ActionType value for SwitchScreen.
        /// </summary>
        SwitchScreen = 3,
        PlayAudio = 4,
        SetVolume = 5,
        OnOffBackLight = 6,
        OnOffBuzzer = 7,
        SetRTC = 8
    }

    /// <summary>
    /// The condition type in conditional execution
    /// </summary>
    public enum ConditionType
    {
        /// <summary>
        /// Always needs no comparison value and Changed compares with the previous value; the rest
        /// compare against an operand.
        /// </summary>
        Always = 0,
        Equal = 1,
        NotEqual = 2,
        LessEqual = 3,
        BiggerEqual = 4,
        LessThan = 5,
        BiggerThan = 6,
        Changed = 7
    }

    /// <summary>
    /// The data type
    /// </summary>
    public enum FormatType
    {
        /// <summary>
        /// Short fits one 16-bit register, Long and Float take two and so follow LongByteOrderType.
        /// </summary>
        Short = 0,
        Long = 1,
        Float = 2,
        String = 3
    }

    /// <summary>
    /// The read write type
    /// </summary>
    public enum ReadWriteType
    {
        ReadWrite = 0,
        OnlyWrite = 1,
        OnlyRead = 2
    }

    /// <summary>
    ///  Ordering of two 8-bit bytes in 16-bit register/16-bit data type 
    /// </summary>
    public enum ShortByteOrderType
    {
        /// <summary>
        /// 12 keeps the high byte first as received; 21 swaps the two bytes, so 0x1234 is read as
        /// 0x3412.
        /// </summary>
        ByteOrder_12 = 0,
        ByteOrder_21 = 1
    }

    /// <summary>
    ///  Ordering of two 16-bit words in two consecutive floats/32-bit data type 
    /// </summary>
    public enum LongByteOrderType
    {
        /// <summary>
        /// Digits name the byte positions of the 32-bit value. For bytes 12 34 56 78: 1234 reads
        /// 0x12345678, 2143 swaps bytes in each word giving 0x34127856, 3412 swaps the words giving
        /// 0x56781234, 4321 reverses all giving 0x78563412.
        /// </summary>
        ByteOrder_1234 = 0,
        ByteOrder_2143 = 1,
        ByteOrder_3412 = 2,
        ByteOrder_4321 = 3
    }

    /// <summary>
    /// The execute mode
    /// </summary>
    public enum ExecuteModeType
    {
        Normal = 0,
        Trigger = 1
    }

    /// <summary>
    /// The switch screen type
    /// </summary>
    public enum ScreenConditionType
    {
        AnyScreen = 0,
        SpecificScreen = 1
    }

    /// <summary>
    /// The variable adjustment type
    /// </summary>
    public enum AdjustmentType
    {
        Increase = 0,
        Decrease = 1
    }

    public enum BoolType
    {
        No = 0,
        Yes = 1
    }

    /// <summary>
    /// The time will be set as
    /// </summary>
    public enum DateTimeType
    {
        DateTime = 0,
        Date = 1,
        Time = 2
    }

    /// <summary>
    /// The language setting
    /// </summary>
    public enum LanguageType
    {
        /// <summary>
        /// Order should match the language list offered for SelectLanguage; append new languages
        /// instead of inserting.
        /// </summary>
        en_US = 0, // English
        zh_CN = 1, // Chinese
        zh_CHT = 2 // TChinese
    }

    /// <summary>
    /// The buzzer control type
    /// </summary>
    public enum BuzzerControlType
    {
        StartShouting = 0,
        EndShouting = 1,
        ConditionControl = 2
    }

    /// <summary>
    /// The buzzer mode type
    /// </summary>
    public enum BuzzerModeType
    {
        Once = 0,
        Cycle = 1
    }

    /// <summary>
    /// The threshold operate type
    /// </summary>
    public enum ThresholdOperateType
    {
        StopAtThreshold = 0,
        CyclicRegulation = 1
    }

    /// <summary>
    /// The parameter type
    /// </summary>
    public enum ParameterType
    {
        Constant = 0,
        Variable = 1
    }

    /// <summary>
    /// The signed type
    /// </summary>
    public enum SignedType
    {
        Unsigned = 0,
        Signed = 1
    }

    /// <summary>
    /// The char set type
    /// </summary>
    public enum CharSetType
    {
        NonUnicode = 0,
        Unicode = 1
    }

    /// <summary>
    ///  display format type
    /// </summary>
    public enum DisplayFormateType
    {
        Default = 0,
        Enable = 1
    }

    /// <summary>
    /// The instruction type
    /// </summary>
    public enum InstructType
    {
        Instruct_JUMP = 0,
        Instruct_MOV = 1,
        Instruct_ADD = 2,
        Instruct_SUB = 3,
        Instruct_AND = 4,
        Instruct_OR = 5,
        Instruct_MUL = 6,
        Instruct_DIV = 7
    }
    /// <summary>
    /// Enable/Disable
    /// </summary>
    public enum DisableEnableType
    {
        Disable = 0,
        Enable = 1

    }
    /// <summary>
    /// save data type
    /// </summary>
    public enum SaveDataType
    {
        NotSave = 0,
        SaveAllVariable = 1,
        SaveSpecificVariable = 2

    }
    #endregion

    #region Interface

    /// <summary>
    /// Implementers refresh their shown property values from their current state when
    /// UpdateProperty is called.
    /// </summary>
    internal interface IWidget
    {
        void UpdateProperty();
    }

    public delegate void CheckVarBindDelegate();

    #endregion

}
