/*
 * Declares the instruction pages as empty UserControl subclasses, one class per page, each with
 * only the default constructor and no members of its own.
 */
using System.Windows.Forms;

namespace serialport
{
    // Instruction pages that MainWindow creates and shows from its tree. No file describes their
    // contents, so each is an empty page.
    public class DeviceConfiguration : UserControl { }
    public class Screen : UserControl { }
    /// <summary>
    /// Button and Screen share their names with WinForms types, so inside namespace serialport
    /// these names mean the pages; this is why Instruction writes out System.Windows.Forms.Button
    /// in full.
    /// </summary>
    public class Button : UserControl { }
    public class TextDisplay1 : UserControl { }
    public class TextDisplay2 : UserControl { }
    public class ProgressMeterSlider : UserControl { }
    public class RTC : UserControl { }
    public class Animation : UserControl { }
    public class ICON : UserControl { }
    public class Graph : UserControl { }
    public class Menu : UserControl { }
    public class SliderSelectControl : UserControl { }
    public class QRCode : UserControl { }
    public class Record : UserControl { }
    public class HistoryGraph : UserControl { }
    public class CircleProgress : UserControl { }
    public class RotateControl : UserControl { }
    public class ShowHideControl : UserControl { }
    public class EnableDisableControl : UserControl { }
    public class SystemKeyborad : UserControl { }
    public class MultipleLanguage : UserControl { }
    public class VideoControl : UserControl { }
    public class Audio : UserControl { }
    public class CameraSet : UserControl { }
    public class ClearScreen : UserControl { }
    public class ScreenLayer : UserControl { }
    public class ScreenShot : UserControl { }
    public class Text : UserControl { }
    public class Image : UserControl { }
    public class SimpleShape1 : UserControl { }
    public class SimpleShape2 : UserControl { }
    public class PolygonalLine : UserControl { }
    public class EnableDisableScreenUpdate : UserControl { }
    public class AutomaticBacklightAdjustment : UserControl { }
    public class Keyboard : UserControl { }
    public class LocalExternalAVInputVideo : UserControl { }
    public class RS485Address : UserControl { }
}
