using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using App.Text;
namespace Ixdavel.Acad.Ui;
public abstract class KlWindowBase:Window{
protected readonly Brush Text;
protected readonly Brush Text2;
protected readonly Brush Muted;
protected readonly Brush Warn;
protected readonly Brush Bg;
protected readonly Grid Grid=new Grid{Margin=new Thickness(0,10,0,0)};
protected readonly TextBlock Status=new TextBlock{TextWrapping=TextWrapping.Wrap,Margin=new Thickness(0,8,0,0),MinHeight=18};
protected readonly StackPanel Body=new StackPanel();
protected UIElement? Pinned;protected UIElement? PinnedTop;
/// <summary>For windows that lay themselves out; the title is only the common prefix.</summary>
protected KlWindowBase():this(string.Empty){}
protected KlWindowBase(string title,double width=860,double labelWidth=230,double fieldWidth=190){
Title=StringTable.TitlePrefix()+title;Width=width;SizeToContent=SizeToContent.Height;ResizeMode=ResizeMode.NoResize;
WindowStartupLocation=WindowStartupLocation.CenterScreen;ShowInTaskbar=false;
Resources.MergedDictionaries.Add(new ResourceDictionary{Source=new Uri(StringTable.Text765(),UriKind.Relative)});
Bg=(Brush)Resources[StringTable.Text767()];Text=(Brush)Resources[StringTable.Text768()];Text2=(Brush)Resources[StringTable.Text834()];
Muted=(Brush)Resources[StringTable.Text772()];Warn=(Brush)Resources[StringTable.Text825()];
Background=Bg;FontFamily=new FontFamily(StringTable.Text769());FontSize=12.5;Status.Foreground=Warn;
Grid.ColumnDefinitions.Add(new ColumnDefinition{Width=new GridLength(labelWidth)});
Grid.ColumnDefinitions.Add(new ColumnDefinition{Width=new GridLength(fieldWidth)});
Grid.ColumnDefinitions.Add(new ColumnDefinition{Width=new GridLength(1,GridUnitType.Star)});
Body.Children.Add(new TextBlock{Text=title,FontSize=15,FontWeight=FontWeights.SemiBold,Foreground=Text,Margin=new Thickness(0,0,0,4)});
KeyDown+=OnKeyDown;
}
protected void Row(string label,FrameworkElement box,string hint=null){
// Each row appends a new grid row, so rows appear in call order.
int r=Grid.RowDefinitions.Count;Grid.RowDefinitions.Add(new RowDefinition{Height=GridLength.Auto,MinHeight=32});
var lb=new TextBlock{Text=label,Foreground=Text,VerticalAlignment=VerticalAlignment.Center,TextWrapping=TextWrapping.Wrap};
var hb=new TextBlock{Text=hint,Foreground=Muted,FontSize=11,VerticalAlignment=VerticalAlignment.Center,Margin=new Thickness(10,0,0,0),TextWrapping=TextWrapping.Wrap};
box.VerticalAlignment=VerticalAlignment.Center;
Grid.SetRow(lb,r);Grid.SetRow(box,r);Grid.SetColumn(box,1);Grid.SetRow(hb,r);Grid.SetColumn(hb,2);
Grid.Children.Add(lb);Grid.Children.Add(box);Grid.Children.Add(hb);
}
/// <summary>
/// Call once, after all Row calls: it adds Grid to Body and builds the window content, and Pinned
/// and PinnedTop must be set before it.
/// </summary>
protected void Finish(string okText,Func<bool> store,params UIElement[] extra){
Body.Children.Add(Grid);
for(int i=0;i<extra.Length;i++)Body.Children.Add(extra[i]);
var buttons=new StackPanel{Orientation=Orientation.Horizontal,HorizontalAlignment=System.Windows.HorizontalAlignment.Right,Margin=new Thickness(0,10,0,0)};
var ok=new Button{Content=okText,Height=28,Padding=new Thickness(16,0,16,0),Margin=new Thickness(0,0,8,0),IsDefault=true,Style=(Style)Resources[StringTable.Text771()]};
var cancel=new Button{Content=StringTable.CancelText(),Height=28,Padding=new Thickness(16,0,16,0),IsCancel=true,Style=(Style)Resources[StringTable.Text770()]};
buttons.Children.Add(ok);buttons.Children.Add(cancel);
var bottom=new StackPanel();if(Pinned!=null)bottom.Children.Add(Pinned);bottom.Children.Add(Status);bottom.Children.Add(buttons);
// The bottom strip is docked first so it claims its space before the scroll viewer, which as the
// last child fills what is left.
var shell=new DockPanel{LastChildFill=true};DockPanel.SetDock(bottom,Dock.Bottom);shell.Children.Add(bottom);
if(PinnedTop!=null){DockPanel.SetDock(PinnedTop,Dock.Top);shell.Children.Add(PinnedTop);}
shell.Children.Add(new ScrollViewer{Content=Body,VerticalScrollBarVisibility=ScrollBarVisibility.Auto,HorizontalScrollBarVisibility=ScrollBarVisibility.Disabled,Focusable=false});
// Caps the height so the buttons stay on screen, with the scroll viewer absorbing overflow; a work
// area of 1040 gives 1000, and the cap never drops below 400.
MaxHeight=Math.Max(400,SystemParameters.WorkArea.Height-40);
Content=new Border{Padding=new Thickness(16),Background=Bg,Child=shell};
// The dialog closes with a true result only when store returns true; on false it stays open, so
// store can report problems through Status.
ok.Click+=(_,_)=>{if(store())DialogResult=true;};
}
protected TextBlock Hint(string text)=>new TextBlock{Text=text,Foreground=Muted,FontSize=11,TextWrapping=TextWrapping.Wrap,Margin=new Thickness(0,0,0,4)};
/// <summary>
/// Static so that field initializers can make paragraphs; the colour is a resource reference to the
/// same theme keys the constructor reads, resolved once the block is in the window.
/// </summary>
protected static TextBlock Para(string text,bool warn=false){
var b=new TextBlock{Text=text,TextWrapping=TextWrapping.Wrap,Margin=new Thickness(0,4,0,0)};
b.SetResourceReference(TextBlock.ForegroundProperty,warn?StringTable.Text825():StringTable.Text834());
return b;}
/// <summary>The body's children: what is added here stacks above the rows grid.</summary>
protected UIElementCollection UI=>Body.Children;
/// <summary>A text box placed as a grid row; returns the box and the row's label.</summary>
protected (TextBox Box,TextBlock Label) Field(string label,string value=""){
var box=new TextBox{Text=value,Height=24};Row(label,box);
return (box,(TextBlock)Grid.Children[Grid.Children.Count-3]);}
/// <summary>
/// A drop-down of choices; plain items become choices whose value is the item itself. The
/// selected value is picked as Select does.
/// </summary>
protected static ComboBox Combo(IEnumerable<object> items=null,object selected=null){
var box=new ComboBox{Height=24,ItemsSource=(items??Enumerable.Empty<object>()).Select(i=>i as Choice??new Choice(i?.ToString()??string.Empty,i)).ToArray()};
Select(box,selected);return box;}
protected static CheckBox Cb(string text,bool isChecked)=>new CheckBox{Content=text,IsChecked=isChecked,Margin=new Thickness(0,4,0,0)};
/// <summary>A thin rule between blocks of the body.</summary>
protected void Divider()=>Body.Children.Add(new Separator{Margin=new Thickness(0,6,0,6),Background=Muted});
/// <summary>A bold heading with a muted hint under it.</summary>
protected UIElement Header(string title,string hint){
var p=new StackPanel{Margin=new Thickness(0,6,0,2)};
p.Children.Add(new TextBlock{Text=title,FontWeight=FontWeights.SemiBold,Foreground=Text});
if(!string.IsNullOrEmpty(hint))p.Children.Add(Hint(hint));
return p;}
/// <summary>
/// A free-standing row for windows that stack their rows in the body: label, field, then an optional
/// element beside the field.
/// </summary>
protected UIElement Line(string label,FrameworkElement box,UIElement extra){
var row=new DockPanel{Margin=new Thickness(0,3,0,3),LastChildFill=false};
var lb=new TextBlock{Text=label,Foreground=Text,Width=200,VerticalAlignment=VerticalAlignment.Center,TextWrapping=TextWrapping.Wrap};
box.VerticalAlignment=VerticalAlignment.Center;
row.Children.Add(lb);row.Children.Add(box);if(extra!=null)row.Children.Add(extra);
return row;}
/// <summary>A plain button for the footer's extra elements.</summary>
protected Button Control(string text,RoutedEventHandler click){
var b=new Button{Content=text,Height=28,Padding=new Thickness(12,0,12,0),Margin=new Thickness(0,10,8,0),HorizontalAlignment=HorizontalAlignment.Left};
b.Click+=click;return b;}
/// <summary>Closes with a true result; for footers whose action closes the window itself.</summary>
protected void OkVoid()=>DialogResult=true;
/// <summary>OK/Cancel strip: the window closes with a true result when apply returns true.</summary>
protected void Footer(Func<bool> apply,string okText=null)=>Finish(okText??StringTable.OkText(),apply);
/// <summary>OK/Cancel strip whose action closes the window itself (OkVoid) when it accepts.</summary>
protected void Footer(Action ok,string okText=null)=>Finish(okText??StringTable.OkText(),()=>{ok();return false;});
/// <summary>
/// Accepts a comma or a dot as the decimal separator by rewriting commas before an invariant parse,
/// so "2,5" and "2.5" both give 2.5. A grouping comma such as "1,000" becomes 1.000, which is 1.
/// </summary>
protected static bool Number(string text,out double v)=>double.TryParse(text.Trim().Replace(',','.'),NumberStyles.Float,CultureInfo.InvariantCulture,out v);
protected static string FormatOrDefault(double? v)=>v is double x?x.ToString(StringTable.NumberFormat(),CultureInfo.GetCultureInfo(StringTable.GetString340())):StringTable.GetString30();
protected sealed record Choice(string Label,object Value){
/// <summary>A choice whose value is its own label.</summary>
public Choice(string Label):this(Label,Label){}
public override string ToString()=>Label;}
/// <summary>
/// Picks the choice whose Value equals value; if none matches, falls back to the first item, and to
/// no selection when the box is empty. Assumes every item is a Choice, since Cast throws otherwise.
/// </summary>
protected static void Select(ComboBox box,object value)
    =>box.SelectedItem=box.Items.Cast<Choice>().FirstOrDefault(b=>Equals(b.Value,value))??(box.Items.Count>0?box.Items[0]:null);
/// <summary>
/// Returns default when nothing is selected or the value is not a T.
/// </summary>
protected static T? Value<T>(ComboBox box)=>(box.SelectedItem as Choice)?.Value is T v?v:default;
/// <summary>
/// Escape closes the dialog even when focus is outside the cancel button.
/// </summary>
void OnKeyDown(object sender,KeyEventArgs e){if(e.Key==Key.Escape)Close();}}
