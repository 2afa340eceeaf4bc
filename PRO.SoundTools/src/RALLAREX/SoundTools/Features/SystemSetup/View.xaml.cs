/*
 * Drives a setup window that picks a speaker layout, draws a layered picture of the room and the
 * amplifier terminals for that layout, and writes speaker models and distances into the view
 * model's SystemChannelLayout. A layout button's Checked event runs SystemTypeActivate behind a
 * modal progress window. checkTB then unchecks the other buttons, whose Unchecked handlers blank
 * the layers, and SystemLayoutSelected sets the layout and redraws it. Picture layers are Images
 * created once in CreatLayers and found again by name alone. Combo handlers push each model or
 * distance into the view model and then call SignalChange. USB watching is hooked on Loaded and
 * unhooked on Closing.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Windows.Interop;
using RALBEVAN;
using RALBEVAN.Communication;
using RALBEVAN.Devices;
using RALBEVAN.Events;
using System.Threading;
using RALLAREX.SoundTools;
using RALLAREX.SoundTools.Design.UserControls;
using RALLAREX.SoundTools.Features.GainStereo;
using System.Reactive.Subjects;
using System.Reactive.Linq;
using RALLAREX.SoundTools.Model;
using System.ComponentModel;
using RALLAREX.SoundTools.Design;
using Microsoft.Win32;
using RALBEVAN.RENNEDOR.Library_Objects.LibraryEntriesRALLAREX;
using RALBEVAN.Framework;

namespace RALLAREX.SoundTools.Features.SystemSetup
{
    /// <summary>
    /// Interaction logic for View.xaml
    /// </summary>
    public partial class View : Window
    {
        /// <summary>
        /// References to the power, DSP and standby LED images. They stay null until CreatLayers
        /// runs AddLayer for those three layers, which stores the new Images here and in the view
        /// model.
        /// </summary>
        private Image _ampLedOn;
        private Image _ampLedDsp;
        private Image _ampLedStandby;

        /// <summary>
        /// Built in the constructor and also set as the window's DataContext, so XAML bindings and
        /// these handlers work on the same instance. Every channel number and distance here is read
        /// or written through its RallarexSystemChannelLayout.
        /// </summary>
        ViewModel viewModel;
        /// <summary>
        /// The open Sub Trim window, or null when none is open. RALLAREX_SubTrim_Click sets it, and
        /// that window's Closed handler clears it. SystemTypeActivate and OnWindow_Closing close it
        /// through this field.
        /// </summary>
        RALLAREX.SoundTools.Features.GainStereo.View _GainInstance;
        /// <summary>
        /// Taken from the view model on the first Sub Trim click and reused for every later trim
        /// window, so later windows edit the same gain object.
        /// </summary>
        RallarexChannelGain subGain1;
        RallarexChannelGain subGain2;
        /// <summary>
        /// Created in OnWindowLoaded. WndProc forwards every window message to it, so the hook must
        /// not be added before this field is set.
        /// </summary>
        UsbFtdiDevice device;
        /// <summary>
        /// True while the left and right model combos hold the full speaker list; false while they
        /// hold the music list. Each loader checks this flag, so a list is rebuilt only when
        /// switching from the other one, and a repeated call keeps the current items and selection.
        /// </summary>
        private bool IsLeftRightSpeakerList;

        /// <summary>
        /// While this is true, the left and right model handlers return at once. Items can then be
        /// changed or selected without pushing a model change to the view model. No other handler
        /// here reads this flag.
        /// </summary>
        public bool suspendSelects = false;

        /// <summary>
        /// Builds the view model and its channel layout, creates all picture layers, points the
        /// labels at the layout and fills the model combos. Layer lookups work only after
        /// CreatLayers, so no step before it may set a layer image.
        /// </summary>
        public View()
        {
            // Runs first because RoomCanvas, AmpCanvas, the labels, the combos and the XAML Table
            // image used below all come from the XAML.
            InitializeComponent();
            viewModel = new ViewModel();
            // The labels below keep this instance as their DataContext. Assigning a different
            // layout object to the view model later would leave them bound to this one.
            viewModel.RallarexSystemChannelLayout = new RALLAREX.SoundTools.Model.SystemChannelLayout();
            // The three LED fields are still unset at this point. CreatLayers below creates the
            // LED images, and AddLayer then passes the new instances to the view model.
            viewModel.AmpLedOn = _ampLedOn;
            viewModel.AmpLedDsp = _ampLedDsp;
            viewModel.AmpLedStandby = _ampLedStandby;


            // CreatLayers runs before DataContext is set. The disconnect label it adds binds by
            // path only, so it picks up the view model once the window's DataContext, set on the
            // next line, is inherited.
            CreatLayers();
            this.DataContext = viewModel;
            // Gives the view model a reference back to this window.
            viewModel.WizardView = this;
            // These labels bind against the channel layout rather than the view model, so their
            // bindings must name layout properties.
            labelSides.DataContext = viewModel.RallarexSystemChannelLayout;
            labelAtmoss.DataContext = viewModel.RallarexSystemChannelLayout;
            labelRears.DataContext = viewModel.RallarexSystemChannelLayout;
            labelSub1.DataContext = viewModel.RallarexSystemChannelLayout;
            labelSub2.DataContext = viewModel.RallarexSystemChannelLayout;
            labelLeft.DataContext = viewModel.RallarexSystemChannelLayout;
            labelRight.DataContext = viewModel.RallarexSystemChannelLayout;
            labelCenter.DataContext = viewModel.RallarexSystemChannelLayout;
            // The model lists are filled only after the view model exists, because they come from
            // it.
            LoadCenterChannelList();
            LoadLeftandRightChannelList();
            LoadTopRearAndSideChannelList();
            LoadSubChannelList();
        }

        /// <summary>
        /// Adds a layer to the room canvas.
        /// </summary>
        private void AddLayer(string imageName, SystemChannelLayout.Layers layer)
        {
            AddLayer(imageName, layer, false);
        }

        /// <summary>
        /// Adds an Image named after the layer to the room canvas or the amplifier canvas. The name
        /// is the only way GetLayerImage and the SetLayerImage overloads find the layer again, so
        /// each layer name must be unique across both canvases; the room canvas is searched first.
        /// </summary>
        private void AddLayer(string imageName, SystemChannelLayout.Layers layer, bool isAmpCanvas)
        {
            // Any room-canvas child that already has this layer's name is removed first, so
            // re-adding a room layer replaces it instead of stacking a second copy. This applies
            // to XAML elements too: the XAML image named Table is removed when the Table layer is
            // added. The amplifier canvas is not searched here.
            RemoveImage(layer.ToString());
            // A new Image is made on every call. For a room layer, any old Image of the same name
            // was removed just above.
            Image imageScreen = new Image();
            // CreatLayers passes null for every layer, so each layer starts with no source and is
            // filled later through SetLayerImage.
            if (!string.IsNullOrEmpty(imageName))
            {
                // Picture files are looked up under Resources/Theory in the PRO.SoundTools
                // assembly, so every file name passed to a layer must exist there.
                BitmapImage leftBitmap = new BitmapImage(new Uri(@"pack://application:,,,/PRO.SoundTools;component/Resources/Theory/" + imageName));
                imageScreen.Source = leftBitmap;
            }
            else
            {
                imageScreen.Source = null;
            }
            // The enum member name becomes the element name. Enum names are valid identifiers, so
            // WPF accepts them as Name values.
            imageScreen.Name = layer.ToString();

            // Only the LED, input and output layers pass true; every other layer goes to the room
            // canvas.
            if (isAmpCanvas)
            {
                this.AmpCanvas.Children.Add(imageScreen);
            }
            else
            {
                this.RoomCanvas.Children.Add(imageScreen);
            }

            // The three status LED layers are kept in fields and handed to the view model, which
            // switches them. Every other layer is reached only by name.
            if (layer == SystemChannelLayout.Layers.AmpLedDsp)
            {
                _ampLedDsp = imageScreen;
                viewModel.AmpLedDsp = _ampLedDsp;
            }
            if (layer == SystemChannelLayout.Layers.AmpLedPower)
            {
                _ampLedOn = imageScreen;
                viewModel.AmpLedOn = _ampLedOn;
            }
            if (layer == SystemChannelLayout.Layers.AmpLedStandby)
            {
                _ampLedStandby = imageScreen;
                viewModel.AmpLedStandby = _ampLedStandby;
            }
        }

        /// <summary>
        /// Forwards with the enum member name, which is the element name AddLayer gave the layer.
        /// </summary>
        private void SetLayerImage(string imageName, int channelNumber, SystemChannelLayout.Layers layer)
        {
            SetLayerImage(imageName, channelNumber, layer.ToString());
        }

        /// <summary>
        /// Forwards to the name-based overload. That overload does not check for a missing layer,
        /// so the layer must already exist.
        /// </summary>
        private void SetLayerImage(string imageName, SystemChannelLayout.Layers layer)
        {
            SetLayerImage(imageName, layer.ToString());
        }

        /// <summary>
        /// Sets a layer's picture by name; a null or empty file name clears it. The named layer
        /// must exist, because the image found here is used without a null check.
        /// </summary>
        private void SetLayerImage(string imageName, string name)
        {
            Image image = GetLayerImage(name);
            BitmapImage leftBitmap = null;
            // The file name is appended to the Resources/Theory pack path exactly as given, spaces
            // included, so "GUI TV.png" must be the resource's exact name.
            if (!string.IsNullOrEmpty(imageName))
            {
                leftBitmap = new BitmapImage(new Uri(@"pack://application:,,,/PRO.SoundTools;component/Resources/Theory/" + imageName));
                image.Source = leftBitmap;
            }
            else
            {
                // Clearing sets Source to null but keeps the Image in its canvas, so the same
                // layer can be filled again by name later.
                image.Source = null;
            }
        }

        /// <summary>
        /// Shows a picture whose file name carries the channel number, or clears the layer when the
        /// number is negative. For example, "Wire L {0}.png" with channel 3 loads "Wire L 3.png". A
        /// missing layer is skipped.
        /// </summary>
        private void SetLayerImage(string imageName, int channelNumber, string name)
        {
            // Zero counts as a real channel and is drawn. "Wire L {0}.png" with channel 0 loads
            // "Wire L 0.png". Only negative numbers clear the layer.
            if(channelNumber > -1)
            {
                string speakerNumberImage = string.Format(imageName, channelNumber);
                // The bitmap is built before the layer is looked up, so a missing layer still
                // loads the file and then drops it.
                BitmapImage leftBitmap = new BitmapImage(new Uri(@"pack://application:,,,/PRO.SoundTools;component/Resources/Theory/" + speakerNumberImage));
                Image image = GetLayerImage(name);
                if (image != null)
                {
                    image.Source = leftBitmap;
                }
            }
            else
            {
                Image image = GetLayerImage(name);
                if (image != null)
                {
                    image.Source = null;
                }
            }
             
        }
        /// <summary>
        /// Same as the overload above, but with a location code from GetLocation. "Output {0}
        /// 3.png" with "LR" loads "Output LR 3.png". An empty code clears the layer, which is how
        /// unused amplifier terminals are blanked.
        /// </summary>
        private void SetLayerImage(string imageName, string channelLocation, SystemChannelLayout.Layers layer)
        {
            // Null and empty codes both clear the layer. This matches the empty string GetLocation
            // returns for an unused terminal.
            if (!string.IsNullOrEmpty(channelLocation))
            {
                // The code fills {0}. The rest of the name, such as the terminal number or a "3-4"
                // bridge suffix, is fixed in the pattern.
                string speakerNumberImage = string.Format(imageName, channelLocation);
                BitmapImage leftBitmap = new BitmapImage(new Uri(@"pack://application:,,,/PRO.SoundTools;component/Resources/Theory/" + speakerNumberImage));
                Image image = GetLayerImage(layer.ToString());
                if (image != null)
                {
                    image.Source = leftBitmap;
                }
            }
            else
            {
                Image image = GetLayerImage(layer.ToString());
                if (image != null)
                {
                    image.Source = null;
                }
            }

        }

        /// <summary>
        /// Finds a layer by name, searching the room canvas first and then the amplifier canvas;
        /// the first match wins. Returns null when no Image has that name.
        /// </summary>
        private Image GetLayerImage(string name)
        {
            // Stays null when neither canvas holds an Image with this name.
            Image image = null;
            foreach (object currentImage in this.RoomCanvas.Children)
            {
                // The type-name test skips children that are not Images, such as the disconnect
                // label added in CreatLayers.
                if (currentImage.GetType().Name == "Image")
                {
                    // Only children whose exact runtime type name is "Image" get here, so a class
                    // derived from Image would not be matched.
                    Image realImage = (Image)currentImage;
                    if (realImage.Name == name)
                    {
                        return realImage;
                    }
                }
            }
            // The amplifier canvas is searched only when no room Image has the name, so a room
            // layer hides an amplifier layer of the same name.
            foreach (object currentImage in this.AmpCanvas.Children)
            {
                if (currentImage.GetType().Name == "Image")
                {
                    Image realImage = (Image)currentImage;
                    if (realImage.Name == name)
                    {
                        return realImage;
                    }
                }
            }

            return image;
        }

        /// <summary>
        /// Forces a room image to re-render by clearing its source and setting the same source
        /// back.
        /// </summary>
        private void RedrawImage(string name)
        {
            // Only the room canvas is searched, and only the first child with the name is redrawn.
            foreach (Image image in this.RoomCanvas.Children)
            {
                if (image.Name == name)
                {
                    // The source is kept in a local, so the same object can be set back after the
                    // null assignment.
                    var imageSource = image.Source;
                    image.Source = null;
                    image.Source = imageSource;
                    break;

                }
            }
        }

        private void RemoveImage(string name)
        {
            // Each room child is read as a FrameworkElement so its Name can be compared. The layer
            // Images and the disconnect Label both qualify.
            foreach (FrameworkElement child in this.RoomCanvas.Children)
            {
                if (child.Name == name)
                {
                    // The loop stops right after the removal, because changing the collection
                    // makes the enumerator throw on its next step.
                    this.RoomCanvas.Children.Remove(child);
                    break;
                }
            }
        }

        /// <summary>
        /// Clears the selection of every disabled combo, so a speaker or distance left over from an
        /// earlier layout does not stay in a position the current layout has switched off. Enabled
        /// combos keep their selection. Clearing a model combo raises its SelectionChanged handler,
        /// which resets that model in the view model to an empty key; the left and right handlers
        /// skip this while suspendSelects is set. Clearing a distance combo does not change the
        /// stored distance, because those handlers return on a null selection.
        /// </summary>
        private void ClearForm()
        {
            // The front model combos come first. A combo the new layout still enables keeps its
            // item, so a model chosen for a role that stays in use survives a layout change.
            if(!LeftModelSelect.IsEnabled)
                this.LeftModelSelect.SelectedItem= null;
            if(!CenterModelSelect.IsEnabled)
                this.CenterModelSelect.SelectedItem = null;
            if(!RightModelSelect.IsEnabled)
                this.RightModelSelect.SelectedItem = null;
            // comboModelAtmos, comboModelRears and comboModelSides hold the same plain-speaker
            // list from LoadTopRearAndSideChannelList, so clearing one leaves the others' choices
            // in place.
            if(!comboModelAtmos.IsEnabled)
                this.comboModelAtmos.SelectedItem = null;
            if(!comboModelRears.IsEnabled)
                this.comboModelRears.SelectedItem = null;
            if(!comboModelSides.IsEnabled)
                this.comboModelSides.SelectedItem = null;
            // Both sub model combos are cleared independently. A layout with one sub disables only
            // the second combo, which drops only the second sub's model.
            if(!comboModelSub1.IsEnabled)
                this.comboModelSub1.SelectedItem = null;
            if(!comboModelSub2.IsEnabled)
                this.comboModelSub2.SelectedItem = null;
            // From here on, the combos hold distances: chair distances for every role first, then
            // corner, then wall.
            if(!comboToChairAtmos.IsEnabled)
                this.comboToChairAtmos.SelectedItem = null;
            if(!comboToChairCenter.IsEnabled)
                this.comboToChairCenter.SelectedItem = null;
            if(!comboToChairLeft.IsEnabled)
                this.comboToChairLeft.SelectedItem = null;
            if(!comboToChairRears.IsEnabled)
                this.comboToChairRears.SelectedItem = null;
            if(!comboToChairRight.IsEnabled)
                this.comboToChairRight.SelectedItem = null;
            if(!comboToChairSides.IsEnabled)
                this.comboToChairSides.SelectedItem = null;
            if(!comboToChairSub1.IsEnabled)
                this.comboToChairSub1.SelectedItem = null;
            if(!comboToChairSub2.IsEnabled)
                this.comboToChairSub2.SelectedItem = null;
            if(!comboToCornerAtmos.IsEnabled)
                this.comboToCornerAtmos.SelectedItem = null;
            if(!comboToCornerCenter.IsEnabled)
                this.comboToCornerCenter.SelectedItem = null;
            if(!comboToCornerLeft.IsEnabled)
                this.comboToCornerLeft.SelectedItem = null;
            if(!comboToCornerRears.IsEnabled)
                this.comboToCornerRears.SelectedItem = null;
            if(!comboToCornerRight.IsEnabled)
                this.comboToCornerRight.SelectedItem = null;
            if(!comboToCornerSides.IsEnabled)
                this.comboToCornerSides.SelectedItem = null;
            if(!comboToCornerSub1.IsEnabled)
                this.comboToCornerSub1.SelectedItem = null;
            if(!comboToCornerSub2.IsEnabled)
                this.comboToCornerSub2.SelectedItem = null;
            if(!comboToWallAtmos.IsEnabled)
                this.comboToWallAtmos.SelectedItem = null;
            if(!comboToWallCenter.IsEnabled)
                this.comboToWallCenter.SelectedItem = null;
            // comboToWallLeftr is the left wall-distance combo; comboToWallLeft_SelectionChanged
            // reads it.
            if(!comboToWallLeftr.IsEnabled)
                this.comboToWallLeftr.SelectedItem = null;
            if(!comboToWallRears.IsEnabled)
                this.comboToWallRears.SelectedItem = null;
            // comboToWallRight is the combo that comboToWallRightr_SelectionChanged reads.
            if(!comboToWallRight.IsEnabled)
                this.comboToWallRight.SelectedItem = null;
            if(!comboToWallSides.IsEnabled)
                this.comboToWallSides.SelectedItem = null;
            if(!comboToWallSub1.IsEnabled)
                this.comboToWallSub1.SelectedItem = null;
            if(!comboToWallSub2.IsEnabled)
                this.comboToWallSub2.SelectedItem = null;

                    
        }

        /// <summary>
        /// Applies a layout key such as "5.1.2" and redraws the room and amplifier pictures for it.
        /// Dispatcher.Invoke runs the whole redraw on the window's thread and returns only when the
        /// redraw has finished.
        /// </summary>
        private void SystemLayoutSelected(string systemLayout)
        {
            // Invoke without a priority uses Send priority. When called on the window's own
            // thread, as from checkTB, the action runs inline before Invoke returns.
            this.Dispatcher.Invoke(new Action(() =>
            {
                // The layout is set first because every channel number read below comes from it.
                viewModel.RallarexSystemChannelLayout.SetChannelLayout(systemLayout);
                viewModel.SignalChangeSystemChannelLayout();
                // ClearForm reads each combo's IsEnabled as it stands after the new layout has
                // been set and signalled.
                ClearForm();
                // Blanks all speaker, wire and terminal layers, so only the layers named in the
                // case below show. The background, TV, table and listener layers stay.
                ResetImages();
                // Music mode is only kept for 2.0; every other layout turns it off.
                if (systemLayout != "2.0")
                {
                    // UnselectMusic can raise SetMusicMode_UnChecked, which reloads the full left
                    // and right lists in the middle of this redraw. Clearing those combos resets
                    // both front models unless suspendSelects is set.
                    UnselectMusic();
                    
                }
                // Each case label must match a toggle button's Content exactly. An unlisted key
                // draws no speakers or wires but still draws the amplifier terminals below.
                // Wire-number layers take their channel from the layout, so a role whose number is
                // negative stays blank.
                switch (systemLayout)
                {
                    // 2.0 has separate left and right speakers. The plain wire pictures go on the
                    // wire layers and the numbered ones on the number layers. With
                    // LeftChannelNumber 1, the left number layer loads "Wire L 1.png".
                    case "2.0":
                        SetLayerImage(@"Wire L.png", SystemChannelLayout.Layers.LeftWire);
                        SetLayerImage(@"Wire R.png", SystemChannelLayout.Layers.RightWire);
                        SetLayerImage(@"Speaker L sb25.png", SystemChannelLayout.Layers.LeftSpeaker);
                        SetLayerImage(@"Speaker R sb25.png", SystemChannelLayout.Layers.RightSpeaker);
                        SetLayerImage(@"Wire L {0}.png", this.viewModel.RallarexSystemChannelLayout.LeftChannelNumber, SystemChannelLayout.Layers.LeftWireNumber);
                        SetLayerImage(@"Wire R {0}.png", this.viewModel.RallarexSystemChannelLayout.RightChannelNumber, SystemChannelLayout.Layers.RightWireNumber);
                        break;
                    // 2.1 switches the number layers to the "sb85" numbered pictures and adds the
                    // first sub: its wire, numbered wire and speaker.
                    case "2.1":
                        SetLayerImage(@"Wire L.png", SystemChannelLayout.Layers.LeftWire);
                        SetLayerImage(@"Wire R.png", SystemChannelLayout.Layers.RightWire);
                        SetLayerImage(@"Speaker L sb25.png", SystemChannelLayout.Layers.LeftSpeaker);
                        SetLayerImage(@"Speaker R sb25.png", SystemChannelLayout.Layers.RightSpeaker);
                        SetLayerImage(@"Wire L sb85 {0}.png", this.viewModel.RallarexSystemChannelLayout.LeftChannelNumber, SystemChannelLayout.Layers.LeftWireNumber);
                        SetLayerImage(@"Wire R sb85 {0}.png", this.viewModel.RallarexSystemChannelLayout.RightChannelNumber, SystemChannelLayout.Layers.RightWireNumber);
                        SetLayerImage(@"Wire Sub L {0}.png", this.viewModel.RallarexSystemChannelLayout.LeftSubChannelNumber, SystemChannelLayout.Layers.LeftSubWireNumber);
                        SetLayerImage(@"Wire Sub L.png", SystemChannelLayout.Layers.LeftSubWire);
                        SetLayerImage(@"Speaker sub12 L.png", SystemChannelLayout.Layers.LeftSub);
                        break;
                    // 2.2 adds a second sub on the right, drawn with the same three kinds of layer
                    // as the left sub.
                    case "2.2":
                        SetLayerImage(@"Wire L.png", SystemChannelLayout.Layers.LeftWire);
                        SetLayerImage(@"Wire R.png", SystemChannelLayout.Layers.RightWire);
                        SetLayerImage(@"Speaker L sb25.png", SystemChannelLayout.Layers.LeftSpeaker);
                        SetLayerImage(@"Speaker R sb25.png", SystemChannelLayout.Layers.RightSpeaker);
                        SetLayerImage(@"Wire L sb85 {0}.png", this.viewModel.RallarexSystemChannelLayout.LeftChannelNumber, SystemChannelLayout.Layers.LeftWireNumber);
                        SetLayerImage(@"Wire R sb85 {0}.png", this.viewModel.RallarexSystemChannelLayout.RightChannelNumber, SystemChannelLayout.Layers.RightWireNumber);
                        SetLayerImage(@"Wire Sub L {0}.png", this.viewModel.RallarexSystemChannelLayout.LeftSubChannelNumber, SystemChannelLayout.Layers.LeftSubWireNumber);
                        SetLayerImage(@"Wire Sub L.png", SystemChannelLayout.Layers.LeftSubWire);
                        SetLayerImage(@"Wire Sub R {0}.png", this.viewModel.RallarexSystemChannelLayout.RightSubChannelNumber, SystemChannelLayout.Layers.RightSubWireNumber);
                        SetLayerImage(@"Wire Sub R.png", SystemChannelLayout.Layers.RightSubWire);
                        SetLayerImage(@"Speaker sub12 L.png", SystemChannelLayout.Layers.LeftSub);
                        SetLayerImage(@"Speaker sub12 R.png", SystemChannelLayout.Layers.RightSub);
                        break;
                    // 3.0 draws the soundbar front: sb85 wires for centre, left and right plus one
                    // centre speaker. The separate left and right speaker layers stay blank from
                    // ResetImages.
                    case "3.0":
                        SetLayerImage(@"Wire C sb85.png", SystemChannelLayout.Layers.CenterWire);
                        SetLayerImage(@"Wire L sb85.png", SystemChannelLayout.Layers.LeftWire);
                        SetLayerImage(@"Wire R sb85.png", SystemChannelLayout.Layers.RightWire);
                        SetLayerImage(@"Speaker sb85.png", SystemChannelLayout.Layers.CenterSpeaker);
                        SetLayerImage(@"Wire C sb85 {0}.png", this.viewModel.RallarexSystemChannelLayout.CenterChannelNumber, SystemChannelLayout.Layers.CenterWireNumber);
                        SetLayerImage(@"Wire L sb85 {0}.png", this.viewModel.RallarexSystemChannelLayout.LeftChannelNumber, SystemChannelLayout.Layers.LeftWireNumber);
                        SetLayerImage(@"Wire R sb85 {0}.png", this.viewModel.RallarexSystemChannelLayout.RightChannelNumber, SystemChannelLayout.Layers.RightWireNumber);
                        break;
                    // 3.1 is 3.0 plus the left sub. Its wire number comes from
                    // LeftSubChannelNumber, so a negative number leaves that layer blank.
                    case "3.1":
                        SetLayerImage(@"Wire C sb85.png", SystemChannelLayout.Layers.CenterWire);
                        SetLayerImage(@"Wire L sb85.png", SystemChannelLayout.Layers.LeftWire);
                        SetLayerImage(@"Wire R sb85.png", SystemChannelLayout.Layers.RightWire);
                        SetLayerImage(@"Speaker sb85.png", SystemChannelLayout.Layers.CenterSpeaker);
                        SetLayerImage(@"Wire C sb85 {0}.png", this.viewModel.RallarexSystemChannelLayout.CenterChannelNumber, SystemChannelLayout.Layers.CenterWireNumber);
                        SetLayerImage(@"Wire L sb85 {0}.png", this.viewModel.RallarexSystemChannelLayout.LeftChannelNumber, SystemChannelLayout.Layers.LeftWireNumber);
                        SetLayerImage(@"Wire R sb85 {0}.png", this.viewModel.RallarexSystemChannelLayout.RightChannelNumber, SystemChannelLayout.Layers.RightWireNumber);
                        SetLayerImage(@"Wire Sub L {0}.png", this.viewModel.RallarexSystemChannelLayout.LeftSubChannelNumber, SystemChannelLayout.Layers.LeftSubWireNumber);
                        SetLayerImage(@"Wire Sub L.png", SystemChannelLayout.Layers.LeftSubWire);
                        SetLayerImage(@"Speaker sub12 L.png", SystemChannelLayout.Layers.LeftSub);
                        break;
                    // 3.2 is 3.0 plus left and right subs.
                    case "3.2":
                        SetLayerImage(@"Wire C sb85.png", SystemChannelLayout.Layers.CenterWire);
                        SetLayerImage(@"Wire L sb85.png", SystemChannelLayout.Layers.LeftWire);
                        SetLayerImage(@"Wire R sb85.png", SystemChannelLayout.Layers.RightWire);
                        SetLayerImage(@"Speaker sb85.png", SystemChannelLayout.Layers.CenterSpeaker);
                        SetLayerImage(@"Wire C sb85 {0}.png", this.viewModel.RallarexSystemChannelLayout.CenterChannelNumber, SystemChannelLayout.Layers.CenterWireNumber);
                        SetLayerImage(@"Wire L sb85 {0}.png", this.viewModel.RallarexSystemChannelLayout.LeftChannelNumber, SystemChannelLayout.Layers.LeftWireNumber);
                        SetLayerImage(@"Wire R sb85 {0}.png", this.viewModel.RallarexSystemChannelLayout.RightChannelNumber, SystemChannelLayout.Layers.RightWireNumber);
                        SetLayerImage(@"Wire Sub L {0}.png", this.viewModel.RallarexSystemChannelLayout.LeftSubChannelNumber, SystemChannelLayout.Layers.LeftSubWireNumber);
                        SetLayerImage(@"Wire Sub L.png", SystemChannelLayout.Layers.LeftSubWire);
                        SetLayerImage(@"Wire Sub R {0}.png", this.viewModel.RallarexSystemChannelLayout.RightSubChannelNumber, SystemChannelLayout.Layers.RightSubWireNumber);
                        SetLayerImage(@"Wire Sub R.png", SystemChannelLayout.Layers.RightSubWire);
                        SetLayerImage(@"Speaker sub12 L.png", SystemChannelLayout.Layers.LeftSub);
                        SetLayerImage(@"Speaker sub12 R.png", SystemChannelLayout.Layers.RightSub);
                        break;
                    // 3.3 is 3.2 plus a rear sub, which uses the RearSub layers and
                    // RearSubChannelNumber.
                    case "3.3":
                        SetLayerImage(@"Wire C sb85.png", SystemChannelLayout.Layers.CenterWire);
                        SetLayerImage(@"Wire L sb85.png", SystemChannelLayout.Layers.LeftWire);
                        SetLayerImage(@"Wire R sb85.png", SystemChannelLayout.Layers.RightWire);
                        SetLayerImage(@"Speaker sb85.png", SystemChannelLayout.Layers.CenterSpeaker);
                        SetLayerImage(@"Wire C sb85 {0}.png", this.viewModel.RallarexSystemChannelLayout.CenterChannelNumber, SystemChannelLayout.Layers.CenterWireNumber);
                        SetLayerImage(@"Wire L sb85 {0}.png", this.viewModel.RallarexSystemChannelLayout.LeftChannelNumber, SystemChannelLayout.Layers.LeftWireNumber);
                        SetLayerImage(@"Wire R sb85 {0}.png", this.viewModel.RallarexSystemChannelLayout.RightChannelNumber, SystemChannelLayout.Layers.RightWireNumber);
                        SetLayerImage(@"Wire Sub L {0}.png", this.viewModel.RallarexSystemChannelLayout.LeftSubChannelNumber, SystemChannelLayout.Layers.LeftSubWireNumber);
                        SetLayerImage(@"Wire Sub L.png", SystemChannelLayout.Layers.LeftSubWire);
                        SetLayerImage(@"Wire Sub R {0}.png", this.viewModel.RallarexSystemChannelLayout.RightSubChannelNumber, SystemChannelLayout.Layers.RightSubWireNumber);
                        SetLayerImage(@"Wire Sub R.png", SystemChannelLayout.Layers.RightSubWire);
                        SetLayerImage(@"Wire Sub Rear {0}.png", this.viewModel.RallarexSystemChannelLayout.RearSubChannelNumber, SystemChannelLayout.Layers.RearSubWireNumber);
                        SetLayerImage(@"Wire Sub Rear.png", SystemChannelLayout.Layers.RearSubWire);
                        SetLayerImage(@"Speaker sub12 L.png", SystemChannelLayout.Layers.LeftSub);
                        SetLayerImage(@"Speaker sub12 R.png", SystemChannelLayout.Layers.RightSub);
                        SetLayerImage(@"Speaker sub12 Rear.png", SystemChannelLayout.Layers.RearSub);
                        break;
                    // 4.0 has separate left and right speakers plus left and right rears. Each has
                    // a plain wire, a numbered wire and a speaker.
                    case "4.0":
                        SetLayerImage(@"Wire L.png", SystemChannelLayout.Layers.LeftWire);
                        SetLayerImage(@"Wire L {0}.png", this.viewModel.RallarexSystemChannelLayout.LeftChannelNumber, SystemChannelLayout.Layers.LeftWireNumber);
                        SetLayerImage(@"Wire R.png", SystemChannelLayout.Layers.RightWire);
                        SetLayerImage(@"Wire R {0}.png", this.viewModel.RallarexSystemChannelLayout.RightChannelNumber, SystemChannelLayout.Layers.RightWireNumber);
                        SetLayerImage(@"Speaker L sb25.png", SystemChannelLayout.Layers.LeftSpeaker);
                        SetLayerImage(@"Speaker R sb25.png", SystemChannelLayout.Layers.RightSpeaker);
                        SetLayerImage(@"Wire LR.png", SystemChannelLayout.Layers.LeftRearWire);
                        SetLayerImage(@"Wire LR {0}.png", this.viewModel.RallarexSystemChannelLayout.LeftRearChannelNumber, SystemChannelLayout.Layers.LeftRearWireNumber);
                        SetLayerImage(@"Wire RR.png", SystemChannelLayout.Layers.RightRearWire);
                        SetLayerImage(@"Wire RR {0}.png", this.viewModel.RallarexSystemChannelLayout.RightRearChannelNumber, SystemChannelLayout.Layers.RightRearWireNumber);
                        SetLayerImage(@"Speaker LR sb25.png", SystemChannelLayout.Layers.LeftRearSpeaker);
                        SetLayerImage(@"Speaker RR sb25.png", SystemChannelLayout.Layers.RightRearSpeaker);
                        // Sets the Table layer again by name, with the same file CreatLayers
                        // already drew.
                        SetLayerImage(@"GUI RALLAREX on Table.png", "Table");
                        break;
                    // 4.1 is 4.0 plus the left sub, without setting the Table layer again.
                    case "4.1":
                        SetLayerImage(@"Wire L.png", SystemChannelLayout.Layers.LeftWire);
                        SetLayerImage(@"Wire L {0}.png", this.viewModel.RallarexSystemChannelLayout.LeftChannelNumber, SystemChannelLayout.Layers.LeftWireNumber);
                        SetLayerImage(@"Wire R.png", SystemChannelLayout.Layers.RightWire);
                        SetLayerImage(@"Wire R {0}.png", this.viewModel.RallarexSystemChannelLayout.RightChannelNumber, SystemChannelLayout.Layers.RightWireNumber);
                        SetLayerImage(@"Speaker L sb25.png", SystemChannelLayout.Layers.LeftSpeaker);
                        SetLayerImage(@"Speaker R sb25.png", SystemChannelLayout.Layers.RightSpeaker);
                        SetLayerImage(@"Wire LR.png", SystemChannelLayout.Layers.LeftRearWire);
                        SetLayerImage(@"Wire LR {0}.png", this.viewModel.RallarexSystemChannelLayout.LeftRearChannelNumber, SystemChannelLayout.Layers.LeftRearWireNumber);
                        SetLayerImage(@"Wire RR.png", SystemChannelLayout.Layers.RightRearWire);
                        SetLayerImage(@"Wire RR {0}.png", this.viewModel.RallarexSystemChannelLayout.RightRearChannelNumber, SystemChannelLayout.Layers.RightRearWireNumber);
                        SetLayerImage(@"Speaker LR sb25.png", SystemChannelLayout.Layers.LeftRearSpeaker);
                        SetLayerImage(@"Speaker RR sb25.png", SystemChannelLayout.Layers.RightRearSpeaker);
                        SetLayerImage(@"Wire Sub L {0}.png", this.viewModel.RallarexSystemChannelLayout.LeftSubChannelNumber, SystemChannelLayout.Layers.LeftSubWireNumber);
                        SetLayerImage(@"Wire Sub L.png", SystemChannelLayout.Layers.LeftSubWire);
                        SetLayerImage(@"Speaker sub12 L.png", SystemChannelLayout.Layers.LeftSub);
                        break;
                    // 4.2 is 4.0 plus left and right subs.
                    case "4.2":
                        SetLayerImage(@"Wire L.png", SystemChannelLayout.Layers.LeftWire);
                        SetLayerImage(@"Wire L {0}.png", this.viewModel.RallarexSystemChannelLayout.LeftChannelNumber, SystemChannelLayout.Layers.LeftWireNumber);
                        SetLayerImage(@"Wire R.png", SystemChannelLayout.Layers.RightWire);
                        SetLayerImage(@"Wire R {0}.png", this.viewModel.RallarexSystemChannelLayout.RightChannelNumber, SystemChannelLayout.Layers.RightWireNumber);
                        SetLayerImage(@"Speaker L sb25.png", SystemChannelLayout.Layers.LeftSpeaker);
                        SetLayerImage(@"Speaker R sb25.png", SystemChannelLayout.Layers.RightSpeaker);
                        SetLayerImage(@"Wire LR.png", SystemChannelLayout.Layers.LeftRearWire);
                        SetLayerImage(@"Wire LR {0}.png", this.viewModel.RallarexSystemChannelLayout.LeftRearChannelNumber, SystemChannelLayout.Layers.LeftRearWireNumber);
                        SetLayerImage(@"Wire RR.png", SystemChannelLayout.Layers.RightRearWire);
                        SetLayerImage(@"Wire RR {0}.png", this.viewModel.RallarexSystemChannelLayout.RightRearChannelNumber, SystemChannelLayout.Layers.RightRearWireNumber);
                        SetLayerImage(@"Speaker LR sb25.png", SystemChannelLayout.Layers.LeftRearSpeaker);
                        SetLayerImage(@"Speaker RR sb25.png", SystemChannelLayout.Layers.RightRearSpeaker);
                        SetLayerImage(@"Wire Sub L {0}.png", this.viewModel.RallarexSystemChannelLayout.LeftSubChannelNumber, SystemChannelLayout.Layers.LeftSubWireNumber);
                        SetLayerImage(@"Wire Sub L.png", SystemChannelLayout.Layers.LeftSubWire);
                        SetLayerImage(@"Wire Sub R {0}.png", this.viewModel.RallarexSystemChannelLayout.RightSubChannelNumber, SystemChannelLayout.Layers.RightSubWireNumber);
                        SetLayerImage(@"Wire Sub R.png", SystemChannelLayout.Layers.RightSubWire);
                        SetLayerImage(@"Speaker sub12 L.png", SystemChannelLayout.Layers.LeftSub);
                        SetLayerImage(@"Speaker sub12 R.png", SystemChannelLayout.Layers.RightSub);
                        break;
                    // 4.3 is 4.0 plus left, right and rear subs. The rear sub layers are set
                    // between the left rear and right rear wires; layer stacking comes from
                    // CreatLayers, not from this order.
                    case "4.3":
                        SetLayerImage(@"Wire L.png", SystemChannelLayout.Layers.LeftWire);
                        SetLayerImage(@"Wire L {0}.png", this.viewModel.RallarexSystemChannelLayout.LeftChannelNumber, SystemChannelLayout.Layers.LeftWireNumber);
                        SetLayerImage(@"Wire R.png", SystemChannelLayout.Layers.RightWire);
                        SetLayerImage(@"Wire R {0}.png", this.viewModel.RallarexSystemChannelLayout.RightChannelNumber, SystemChannelLayout.Layers.RightWireNumber);
                        SetLayerImage(@"Speaker L sb25.png", SystemChannelLayout.Layers.LeftSpeaker);
                        SetLayerImage(@"Speaker R sb25.png", SystemChannelLayout.Layers.RightSpeaker);
                        SetLayerImage(@"Wire LR.png", SystemChannelLayout.Layers.LeftRearWire);
                        SetLayerImage(@"Wire LR {0}.png", this.viewModel.RallarexSystemChannelLayout.LeftRearChannelNumber, SystemChannelLayout.Layers.LeftRearWireNumber);
                        SetLayerImage(@"Wire Sub Rear {0}.png", this.viewModel.RallarexSystemChannelLayout.RearSubChannelNumber, SystemChannelLayout.Layers.RearSubWireNumber);
                        SetLayerImage(@"Wire Sub Rear.png", SystemChannelLayout.Layers.RearSubWire);
                        SetLayerImage(@"Wire RR.png", SystemChannelLayout.Layers.RightRearWire);
                        SetLayerImage(@"Wire RR {0}.png", this.viewModel.RallarexSystemChannelLayout.RightRearChannelNumber, SystemChannelLayout.Layers.RightRearWireNumber);
                        SetLayerImage(@"Speaker LR sb25.png", SystemChannelLayout.Layers.LeftRearSpeaker);
                        SetLayerImage(@"Speaker RR sb25.png", SystemChannelLayout.Layers.RightRearSpeaker);
                        SetLayerImage(@"Wire Sub L {0}.png", this.viewModel.RallarexSystemChannelLayout.LeftSubChannelNumber, SystemChannelLayout.Layers.LeftSubWireNumber);
                        SetLayerImage(@"Wire Sub L.png", SystemChannelLayout.Layers.LeftSubWire);
                        SetLayerImage(@"Wire Sub R {0}.png", this.viewModel.RallarexSystemChannelLayout.RightSubChannelNumber, SystemChannelLayout.Layers.RightSubWireNumber);
                        SetLayerImage(@"Wire Sub R.png", SystemChannelLayout.Layers.RightSubWire);
                        
                        SetLayerImage(@"Speaker sub12 L.png", SystemChannelLayout.Layers.LeftSub);
                        SetLayerImage(@"Speaker sub12 R.png", SystemChannelLayout.Layers.RightSub);
                        SetLayerImage(@"Speaker sub12 Rear.png", SystemChannelLayout.Layers.RearSub);
                        break;
                    // 4.1.2 is 4.1 plus left and right top speakers, each with a plain wire, a
                    // numbered wire and a speaker.
                    case "4.1.2":
                        SetLayerImage(@"Wire L.png", SystemChannelLayout.Layers.LeftWire);
                        SetLayerImage(@"Wire L {0}.png", this.viewModel.RallarexSystemChannelLayout.LeftChannelNumber, SystemChannelLayout.Layers.LeftWireNumber);
                        SetLayerImage(@"Wire R.png", SystemChannelLayout.Layers.RightWire);
                        SetLayerImage(@"Wire R {0}.png", this.viewModel.RallarexSystemChannelLayout.RightChannelNumber, SystemChannelLayout.Layers.RightWireNumber);
                        SetLayerImage(@"Speaker L sb25.png", SystemChannelLayout.Layers.LeftSpeaker);
                        SetLayerImage(@"Speaker R sb25.png", SystemChannelLayout.Layers.RightSpeaker);
                        SetLayerImage(@"Wire LR.png", SystemChannelLayout.Layers.LeftRearWire);
                        SetLayerImage(@"Wire LR {0}.png", this.viewModel.RallarexSystemChannelLayout.LeftRearChannelNumber, SystemChannelLayout.Layers.LeftRearWireNumber);
                        SetLayerImage(@"Wire LT.png", SystemChannelLayout.Layers.LeftTopWire);
                        SetLayerImage(@"Wire LT {0}.png", this.viewModel.RallarexSystemChannelLayout.LeftTopChannelNumber, SystemChannelLayout.Layers.LeftTopWireNumber);
                        SetLayerImage(@"Wire RR.png", SystemChannelLayout.Layers.RightRearWire);
                        SetLayerImage(@"Wire RR {0}.png", this.viewModel.RallarexSystemChannelLayout.RightRearChannelNumber, SystemChannelLayout.Layers.RightRearWireNumber);
                        SetLayerImage(@"Speaker LR sb25.png", SystemChannelLayout.Layers.LeftRearSpeaker);
                        SetLayerImage(@"Speaker RR sb25.png", SystemChannelLayout.Layers.RightRearSpeaker);
                        SetLayerImage(@"Wire Sub L {0}.png", this.viewModel.RallarexSystemChannelLayout.LeftSubChannelNumber, SystemChannelLayout.Layers.LeftSubWireNumber);
                        SetLayerImage(@"Wire Sub L.png", SystemChannelLayout.Layers.LeftSubWire);
                        SetLayerImage(@"Wire RT.png", SystemChannelLayout.Layers.RightTopWire);
                        SetLayerImage(@"Wire RT {0}.png", this.viewModel.RallarexSystemChannelLayout.RightTopChannelNumber, SystemChannelLayout.Layers.RightTopWireNumber);
                        SetLayerImage(@"Speaker LT sb25.png", SystemChannelLayout.Layers.LeftTopSpeaker);
                        SetLayerImage(@"Speaker RT sb25.png", SystemChannelLayout.Layers.RightTopSpeaker);
                        SetLayerImage(@"Speaker sub12 L.png", SystemChannelLayout.Layers.LeftSub);
                        break;
                    // 4.2.2 is 4.1.2 plus the right sub.
                    case "4.2.2":
                        SetLayerImage(@"Wire L.png", SystemChannelLayout.Layers.LeftWire);
                        SetLayerImage(@"Wire L {0}.png", this.viewModel.RallarexSystemChannelLayout.LeftChannelNumber, SystemChannelLayout.Layers.LeftWireNumber);
                        SetLayerImage(@"Wire R.png", SystemChannelLayout.Layers.RightWire);
                        SetLayerImage(@"Wire R {0}.png", this.viewModel.RallarexSystemChannelLayout.RightChannelNumber, SystemChannelLayout.Layers.RightWireNumber);
                        SetLayerImage(@"Speaker L sb25.png", SystemChannelLayout.Layers.LeftSpeaker);
                        SetLayerImage(@"Speaker R sb25.png", SystemChannelLayout.Layers.RightSpeaker);
                        SetLayerImage(@"Wire LR.png", SystemChannelLayout.Layers.LeftRearWire);
                        SetLayerImage(@"Wire LR {0}.png", this.viewModel.RallarexSystemChannelLayout.LeftRearChannelNumber, SystemChannelLayout.Layers.LeftRearWireNumber);
                        SetLayerImage(@"Wire LT.png", SystemChannelLayout.Layers.LeftTopWire);
                        SetLayerImage(@"Wire LT {0}.png", this.viewModel.RallarexSystemChannelLayout.LeftTopChannelNumber, SystemChannelLayout.Layers.LeftTopWireNumber);
                        SetLayerImage(@"Wire RR.png", SystemChannelLayout.Layers.RightRearWire);
                        SetLayerImage(@"Wire RR {0}.png", this.viewModel.RallarexSystemChannelLayout.RightRearChannelNumber, SystemChannelLayout.Layers.RightRearWireNumber);
                        SetLayerImage(@"Speaker LR sb25.png", SystemChannelLayout.Layers.LeftRearSpeaker);
                        SetLayerImage(@"Speaker RR sb25.png", SystemChannelLayout.Layers.RightRearSpeaker);
                        SetLayerImage(@"Wire Sub L {0}.png", this.viewModel.RallarexSystemChannelLayout.LeftSubChannelNumber, SystemChannelLayout.Layers.LeftSubWireNumber);
                        SetLayerImage(@"Wire Sub L.png", SystemChannelLayout.Layers.LeftSubWire);
                        SetLayerImage(@"Wire Sub R {0}.png", this.viewModel.RallarexSystemChannelLayout.RightSubChannelNumber, SystemChannelLayout.Layers.RightSubWireNumber);
                        SetLayerImage(@"Wire Sub R.png", SystemChannelLayout.Layers.RightSubWire);
                        SetLayerImage(@"Wire RT.png", SystemChannelLayout.Layers.RightTopWire);
                        SetLayerImage(@"Wire RT {0}.png", this.viewModel.RallarexSystemChannelLayout.RightTopChannelNumber, SystemChannelLayout.Layers.RightTopWireNumber);
                        SetLayerImage(@"Speaker LT sb25.png", SystemChannelLayout.Layers.LeftTopSpeaker);
                        SetLayerImage(@"Speaker RT sb25.png", SystemChannelLayout.Layers.RightTopSpeaker);
                        SetLayerImage(@"Speaker sub12 L.png", SystemChannelLayout.Layers.LeftSub);
                        SetLayerImage(@"Speaker sub12 R.png", SystemChannelLayout.Layers.RightSub);
                        break;
                    // 4.3.2 is 4.2.2 plus the rear sub.
                    case "4.3.2":
                        SetLayerImage(@"Wire L.png", SystemChannelLayout.Layers.LeftWire);
                        SetLayerImage(@"Wire L {0}.png", this.viewModel.RallarexSystemChannelLayout.LeftChannelNumber, SystemChannelLayout.Layers.LeftWireNumber);
                        SetLayerImage(@"Wire R.png", SystemChannelLayout.Layers.RightWire);
                        SetLayerImage(@"Wire R {0}.png", this.viewModel.RallarexSystemChannelLayout.RightChannelNumber, SystemChannelLayout.Layers.RightWireNumber);
                        SetLayerImage(@"Speaker L sb25.png", SystemChannelLayout.Layers.LeftSpeaker);
                        SetLayerImage(@"Speaker R sb25.png", SystemChannelLayout.Layers.RightSpeaker);
                        SetLayerImage(@"Wire LR.png", SystemChannelLayout.Layers.LeftRearWire);
                        SetLayerImage(@"Wire LR {0}.png", this.viewModel.RallarexSystemChannelLayout.LeftRearChannelNumber, SystemChannelLayout.Layers.LeftRearWireNumber);
                        SetLayerImage(@"Wire LT.png", SystemChannelLayout.Layers.LeftTopWire);
                        SetLayerImage(@"Wire LT {0}.png", this.viewModel.RallarexSystemChannelLayout.LeftTopChannelNumber, SystemChannelLayout.Layers.LeftTopWireNumber);
                        SetLayerImage(@"Wire Sub Rear {0}.png", this.viewModel.RallarexSystemChannelLayout.RearSubChannelNumber, SystemChannelLayout.Layers.RearSubWireNumber);
                        SetLayerImage(@"Wire Sub Rear.png", SystemChannelLayout.Layers.RearSubWire);
                        SetLayerImage(@"Wire RR.png", SystemChannelLayout.Layers.RightRearWire);
                        SetLayerImage(@"Wire RR {0}.png", this.viewModel.RallarexSystemChannelLayout.RightRearChannelNumber, SystemChannelLayout.Layers.RightRearWireNumber);
                        SetLayerImage(@"Speaker LR sb25.png", SystemChannelLayout.Layers.LeftRearSpeaker);
                        SetLayerImage(@"Speaker RR sb25.png", SystemChannelLayout.Layers.RightRearSpeaker);
                        SetLayerImage(@"Wire Sub L {0}.png", this.viewModel.RallarexSystemChannelLayout.LeftSubChannelNumber, SystemChannelLayout.Layers.LeftSubWireNumber);
                        SetLayerImage(@"Wire Sub L.png", SystemChannelLayout.Layers.LeftSubWire);
                        SetLayerImage(@"Wire Sub R {0}.png", this.viewModel.RallarexSystemChannelLayout.RightSubChannelNumber, SystemChannelLayout.Layers.RightSubWireNumber);
                        SetLayerImage(@"Wire Sub R.png", SystemChannelLayout.Layers.RightSubWire);
                        SetLayerImage(@"Wire RT.png", SystemChannelLayout.Layers.RightTopWire);
                        SetLayerImage(@"Wire RT {0}.png", this.viewModel.RallarexSystemChannelLayout.RightTopChannelNumber, SystemChannelLayout.Layers.RightTopWireNumber);
                        SetLayerImage(@"Speaker LT sb25.png", SystemChannelLayout.Layers.LeftTopSpeaker);
                        SetLayerImage(@"Speaker RT sb25.png", SystemChannelLayout.Layers.RightTopSpeaker);
                        SetLayerImage(@"Speaker sub12 L.png", SystemChannelLayout.Layers.LeftSub);
                        SetLayerImage(@"Speaker sub12 R.png", SystemChannelLayout.Layers.RightSub);
                        SetLayerImage(@"Speaker sub12 Rear.png", SystemChannelLayout.Layers.RearSub);

                        break;
                    // 5.0 is the soundbar front of 3.0 plus left and right rears. It has no sub
                    // layers.
                    case "5.0":
                        SetLayerImage(@"Wire C sb85.png", SystemChannelLayout.Layers.CenterWire);
                        SetLayerImage(@"Wire L sb85.png", SystemChannelLayout.Layers.LeftWire);
                        SetLayerImage(@"Wire R sb85.png", SystemChannelLayout.Layers.RightWire);
                        SetLayerImage(@"Speaker sb85.png", SystemChannelLayout.Layers.CenterSpeaker);
                        SetLayerImage(@"Wire C sb85 {0}.png", this.viewModel.RallarexSystemChannelLayout.CenterChannelNumber, SystemChannelLayout.Layers.CenterWireNumber);
                        SetLayerImage(@"Wire L sb85 {0}.png", this.viewModel.RallarexSystemChannelLayout.LeftChannelNumber, SystemChannelLayout.Layers.LeftWireNumber);
                        SetLayerImage(@"Wire R sb85 {0}.png", this.viewModel.RallarexSystemChannelLayout.RightChannelNumber, SystemChannelLayout.Layers.RightWireNumber);
                        SetLayerImage(@"Wire LR.png", SystemChannelLayout.Layers.LeftRearWire);
                        SetLayerImage(@"Wire LR {0}.png", this.viewModel.RallarexSystemChannelLayout.LeftRearChannelNumber, SystemChannelLayout.Layers.LeftRearWireNumber);
                        SetLayerImage(@"Wire RR.png", SystemChannelLayout.Layers.RightRearWire);
                        SetLayerImage(@"Wire RR {0}.png", this.viewModel.RallarexSystemChannelLayout.RightRearChannelNumber, SystemChannelLayout.Layers.RightRearWireNumber);
                        SetLayerImage(@"Speaker LR sb25.png", SystemChannelLayout.Layers.LeftRearSpeaker);
                        SetLayerImage(@"Speaker RR sb25.png", SystemChannelLayout.Layers.RightRearSpeaker);
                        break;
                    // 5.1 is 5.0 plus the left sub.
                    case "5.1":
                        SetLayerImage(@"Wire C sb85.png", SystemChannelLayout.Layers.CenterWire);
                        SetLayerImage(@"Wire L sb85.png", SystemChannelLayout.Layers.LeftWire);
                        SetLayerImage(@"Wire R sb85.png", SystemChannelLayout.Layers.RightWire);
                        SetLayerImage(@"Speaker sb85.png", SystemChannelLayout.Layers.CenterSpeaker);
                        SetLayerImage(@"Wire C sb85 {0}.png", this.viewModel.RallarexSystemChannelLayout.CenterChannelNumber, SystemChannelLayout.Layers.CenterWireNumber);
                        SetLayerImage(@"Wire L sb85 {0}.png", this.viewModel.RallarexSystemChannelLayout.LeftChannelNumber, SystemChannelLayout.Layers.LeftWireNumber);
                        SetLayerImage(@"Wire R sb85 {0}.png", this.viewModel.RallarexSystemChannelLayout.RightChannelNumber, SystemChannelLayout.Layers.RightWireNumber);
                        SetLayerImage(@"Wire LR.png", SystemChannelLayout.Layers.LeftRearWire);
                        SetLayerImage(@"Wire LR {0}.png", this.viewModel.RallarexSystemChannelLayout.LeftRearChannelNumber, SystemChannelLayout.Layers.LeftRearWireNumber);
                        SetLayerImage(@"Wire RR.png", SystemChannelLayout.Layers.RightRearWire);
                        SetLayerImage(@"Wire RR {0}.png", this.viewModel.RallarexSystemChannelLayout.RightRearChannelNumber, SystemChannelLayout.Layers.RightRearWireNumber);
                        SetLayerImage(@"Speaker LR sb25.png", SystemChannelLayout.Layers.LeftRearSpeaker);
                        SetLayerImage(@"Speaker RR sb25.png", SystemChannelLayout.Layers.RightRearSpeaker);
                        SetLayerImage(@"Wire Sub L {0}.png", this.viewModel.RallarexSystemChannelLayout.LeftSubChannelNumber, SystemChannelLayout.Layers.LeftSubWireNumber);
                        SetLayerImage(@"Wire Sub L.png", SystemChannelLayout.Layers.LeftSubWire);
                        SetLayerImage(@"Speaker sub12 L.png", SystemChannelLayout.Layers.LeftSub);
                        break;
                    // 5.2 is 5.0 plus left and right subs.
                    case "5.2":
                        SetLayerImage(@"Wire C sb85.png", SystemChannelLayout.Layers.CenterWire);
                        SetLayerImage(@"Wire L sb85.png", SystemChannelLayout.Layers.LeftWire);
                        SetLayerImage(@"Wire R sb85.png", SystemChannelLayout.Layers.RightWire);
                        SetLayerImage(@"Speaker sb85.png", SystemChannelLayout.Layers.CenterSpeaker);
                        SetLayerImage(@"Wire C sb85 {0}.png", this.viewModel.RallarexSystemChannelLayout.CenterChannelNumber, SystemChannelLayout.Layers.CenterWireNumber);
                        SetLayerImage(@"Wire L sb85 {0}.png", this.viewModel.RallarexSystemChannelLayout.LeftChannelNumber, SystemChannelLayout.Layers.LeftWireNumber);
                        SetLayerImage(@"Wire R sb85 {0}.png", this.viewModel.RallarexSystemChannelLayout.RightChannelNumber, SystemChannelLayout.Layers.RightWireNumber);
                        SetLayerImage(@"Wire LR.png", SystemChannelLayout.Layers.LeftRearWire);
                        SetLayerImage(@"Wire LR {0}.png", this.viewModel.RallarexSystemChannelLayout.LeftRearChannelNumber, SystemChannelLayout.Layers.LeftRearWireNumber);
                        SetLayerImage(@"Wire RR.png", SystemChannelLayout.Layers.RightRearWire);
                        SetLayerImage(@"Wire RR {0}.png", this.viewModel.RallarexSystemChannelLayout.RightRearChannelNumber, SystemChannelLayout.Layers.RightRearWireNumber);
                        SetLayerImage(@"Speaker LR sb25.png", SystemChannelLayout.Layers.LeftRearSpeaker);
                        SetLayerImage(@"Speaker RR sb25.png", SystemChannelLayout.Layers.RightRearSpeaker);
                        SetLayerImage(@"Wire Sub L {0}.png", this.viewModel.RallarexSystemChannelLayout.LeftSubChannelNumber, SystemChannelLayout.Layers.LeftSubWireNumber);
                        SetLayerImage(@"Wire Sub L.png", SystemChannelLayout.Layers.LeftSubWire);
                        SetLayerImage(@"Wire Sub R {0}.png", this.viewModel.RallarexSystemChannelLayout.RightSubChannelNumber, SystemChannelLayout.Layers.RightSubWireNumber);
                        SetLayerImage(@"Wire Sub R.png", SystemChannelLayout.Layers.RightSubWire);
                        SetLayerImage(@"Speaker sub12 L.png", SystemChannelLayout.Layers.LeftSub);
                        SetLayerImage(@"Speaker sub12 R.png", SystemChannelLayout.Layers.RightSub);
                        break;
                    // 5.3 is 5.2 plus the rear sub.
                    case "5.3":
                        SetLayerImage(@"Wire C sb85.png", SystemChannelLayout.Layers.CenterWire);
                        SetLayerImage(@"Wire L sb85.png", SystemChannelLayout.Layers.LeftWire);
                        SetLayerImage(@"Wire R sb85.png", SystemChannelLayout.Layers.RightWire);
                        SetLayerImage(@"Speaker sb85.png", SystemChannelLayout.Layers.CenterSpeaker);
                        SetLayerImage(@"Wire C sb85 {0}.png", this.viewModel.RallarexSystemChannelLayout.CenterChannelNumber, SystemChannelLayout.Layers.CenterWireNumber);
                        SetLayerImage(@"Wire L sb85 {0}.png", this.viewModel.RallarexSystemChannelLayout.LeftChannelNumber, SystemChannelLayout.Layers.LeftWireNumber);
                        SetLayerImage(@"Wire R sb85 {0}.png", this.viewModel.RallarexSystemChannelLayout.RightChannelNumber, SystemChannelLayout.Layers.RightWireNumber);
                        SetLayerImage(@"Wire LR.png", SystemChannelLayout.Layers.LeftRearWire);
                        SetLayerImage(@"Wire LR {0}.png", this.viewModel.RallarexSystemChannelLayout.LeftRearChannelNumber, SystemChannelLayout.Layers.LeftRearWireNumber);
                        SetLayerImage(@"Wire RR.png", SystemChannelLayout.Layers.RightRearWire);
                        SetLayerImage(@"Wire RR {0}.png", this.viewModel.RallarexSystemChannelLayout.RightRearChannelNumber, SystemChannelLayout.Layers.RightRearWireNumber);
                        SetLayerImage(@"Speaker LR sb25.png", SystemChannelLayout.Layers.LeftRearSpeaker);
                        SetLayerImage(@"Speaker RR sb25.png", SystemChannelLayout.Layers.RightRearSpeaker);
                        SetLayerImage(@"Wire Sub L {0}.png", this.viewModel.RallarexSystemChannelLayout.LeftSubChannelNumber, SystemChannelLayout.Layers.LeftSubWireNumber);
                        SetLayerImage(@"Wire Sub L.png", SystemChannelLayout.Layers.LeftSubWire);
                        SetLayerImage(@"Wire Sub R {0}.png", this.viewModel.RallarexSystemChannelLayout.RightSubChannelNumber, SystemChannelLayout.Layers.RightSubWireNumber);
                        SetLayerImage(@"Wire Sub R.png", SystemChannelLayout.Layers.RightSubWire);
                        SetLayerImage(@"Wire Sub Rear {0}.png", this.viewModel.RallarexSystemChannelLayout.RearSubChannelNumber, SystemChannelLayout.Layers.RearSubWireNumber);
                        SetLayerImage(@"Wire Sub Rear.png", SystemChannelLayout.Layers.RearSubWire);
                        SetLayerImage(@"Speaker sub12 L.png", SystemChannelLayout.Layers.LeftSub);
                        SetLayerImage(@"Speaker sub12 R.png", SystemChannelLayout.Layers.RightSub);
                        SetLayerImage(@"Speaker sub12 Rear.png", SystemChannelLayout.Layers.RearSub);
                        break;
                    // 5.1.2 is 5.1 plus left and right tops.
                    case "5.1.2":
                        SetLayerImage(@"Wire C sb85.png", SystemChannelLayout.Layers.CenterWire);
                        SetLayerImage(@"Wire L sb85.png", SystemChannelLayout.Layers.LeftWire);
                        SetLayerImage(@"Wire R sb85.png", SystemChannelLayout.Layers.RightWire);
                        SetLayerImage(@"Speaker sb85.png", SystemChannelLayout.Layers.CenterSpeaker);
                        SetLayerImage(@"Wire C sb85 {0}.png", this.viewModel.RallarexSystemChannelLayout.CenterChannelNumber, SystemChannelLayout.Layers.CenterWireNumber);
                        SetLayerImage(@"Wire L sb85 {0}.png", this.viewModel.RallarexSystemChannelLayout.LeftChannelNumber, SystemChannelLayout.Layers.LeftWireNumber);
                        SetLayerImage(@"Wire R sb85 {0}.png", this.viewModel.RallarexSystemChannelLayout.RightChannelNumber, SystemChannelLayout.Layers.RightWireNumber);
                        SetLayerImage(@"Wire LR.png", SystemChannelLayout.Layers.LeftRearWire);
                        SetLayerImage(@"Wire LR {0}.png", this.viewModel.RallarexSystemChannelLayout.LeftRearChannelNumber, SystemChannelLayout.Layers.LeftRearWireNumber);
                        SetLayerImage(@"Wire RR.png", SystemChannelLayout.Layers.RightRearWire);
                        SetLayerImage(@"Wire RR {0}.png", this.viewModel.RallarexSystemChannelLayout.RightRearChannelNumber, SystemChannelLayout.Layers.RightRearWireNumber);
                        SetLayerImage(@"Speaker LR sb25.png", SystemChannelLayout.Layers.LeftRearSpeaker);
                        SetLayerImage(@"Speaker RR sb25.png", SystemChannelLayout.Layers.RightRearSpeaker);
                        SetLayerImage(@"Wire LT.png", SystemChannelLayout.Layers.LeftTopWire);
                        SetLayerImage(@"Wire LT {0}.png", this.viewModel.RallarexSystemChannelLayout.LeftTopChannelNumber, SystemChannelLayout.Layers.LeftTopWireNumber);
                        SetLayerImage(@"Wire Sub L {0}.png", this.viewModel.RallarexSystemChannelLayout.LeftSubChannelNumber, SystemChannelLayout.Layers.LeftSubWireNumber);
                        SetLayerImage(@"Wire Sub L.png", SystemChannelLayout.Layers.LeftSubWire);
                        SetLayerImage(@"Speaker sub12 L.png", SystemChannelLayout.Layers.LeftSub);
                        SetLayerImage(@"Wire RT.png", SystemChannelLayout.Layers.RightTopWire);
                        SetLayerImage(@"Wire RT {0}.png", this.viewModel.RallarexSystemChannelLayout.RightTopChannelNumber, SystemChannelLayout.Layers.RightTopWireNumber);
                        SetLayerImage(@"Speaker LT sb25.png", SystemChannelLayout.Layers.LeftTopSpeaker);
                        SetLayerImage(@"Speaker RT sb25.png", SystemChannelLayout.Layers.RightTopSpeaker);
                        break;
                    // 5.2.2 is 5.1.2 plus the right sub's wire, numbered wire and speaker.
                    case "5.2.2":
                        SetLayerImage(@"Wire C sb85.png", SystemChannelLayout.Layers.CenterWire);
                        SetLayerImage(@"Wire L sb85.png", SystemChannelLayout.Layers.LeftWire);
                        SetLayerImage(@"Wire R sb85.png", SystemChannelLayout.Layers.RightWire);
                        SetLayerImage(@"Speaker sb85.png", SystemChannelLayout.Layers.CenterSpeaker);
                        SetLayerImage(@"Wire C sb85 {0}.png", this.viewModel.RallarexSystemChannelLayout.CenterChannelNumber, SystemChannelLayout.Layers.CenterWireNumber);
                        SetLayerImage(@"Wire L sb85 {0}.png", this.viewModel.RallarexSystemChannelLayout.LeftChannelNumber, SystemChannelLayout.Layers.LeftWireNumber);
                        SetLayerImage(@"Wire R sb85 {0}.png", this.viewModel.RallarexSystemChannelLayout.RightChannelNumber, SystemChannelLayout.Layers.RightWireNumber);
                        SetLayerImage(@"Wire LR.png", SystemChannelLayout.Layers.LeftRearWire);
                        SetLayerImage(@"Wire LR {0}.png", this.viewModel.RallarexSystemChannelLayout.LeftRearChannelNumber, SystemChannelLayout.Layers.LeftRearWireNumber);
                        SetLayerImage(@"Wire RR.png", SystemChannelLayout.Layers.RightRearWire);
                        SetLayerImage(@"Wire RR {0}.png", this.viewModel.RallarexSystemChannelLayout.RightRearChannelNumber, SystemChannelLayout.Layers.RightRearWireNumber);
                        SetLayerImage(@"Speaker LR sb25.png", SystemChannelLayout.Layers.LeftRearSpeaker);
                        SetLayerImage(@"Speaker RR sb25.png", SystemChannelLayout.Layers.RightRearSpeaker);
                        SetLayerImage(@"Wire LT.png", SystemChannelLayout.Layers.LeftTopWire);
                        SetLayerImage(@"Wire LT {0}.png", this.viewModel.RallarexSystemChannelLayout.LeftTopChannelNumber, SystemChannelLayout.Layers.LeftTopWireNumber);
                        SetLayerImage(@"Wire Sub L {0}.png", this.viewModel.RallarexSystemChannelLayout.LeftSubChannelNumber, SystemChannelLayout.Layers.LeftSubWireNumber);
                        SetLayerImage(@"Wire Sub L.png", SystemChannelLayout.Layers.LeftSubWire);
                        SetLayerImage(@"Wire Sub R {0}.png", this.viewModel.RallarexSystemChannelLayout.RightSubChannelNumber, SystemChannelLayout.Layers.RightSubWireNumber);
                        SetLayerImage(@"Wire Sub R.png", SystemChannelLayout.Layers.RightSubWire);
                        SetLayerImage(@"Speaker sub12 L.png", SystemChannelLayout.Layers.LeftSub);
                        SetLayerImage(@"Wire RT.png", SystemChannelLayout.Layers.RightTopWire);
                        SetLayerImage(@"Wire RT {0}.png", this.viewModel.RallarexSystemChannelLayout.RightTopChannelNumber, SystemChannelLayout.Layers.RightTopWireNumber);
                        SetLayerImage(@"Speaker LT sb25.png", SystemChannelLayout.Layers.LeftTopSpeaker);
                        SetLayerImage(@"Speaker RT sb25.png", SystemChannelLayout.Layers.RightTopSpeaker);
                        SetLayerImage(@"Speaker sub12 R.png", SystemChannelLayout.Layers.RightSub);
                        break;
                    // 7.0 is the soundbar front plus left and right sides and left and right
                    // rears. It has no sub layers.
                    case "7.0":
                        SetLayerImage(@"Wire C sb85.png", SystemChannelLayout.Layers.CenterWire);
                        SetLayerImage(@"Wire L sb85.png", SystemChannelLayout.Layers.LeftWire);
                        SetLayerImage(@"Wire R sb85.png", SystemChannelLayout.Layers.RightWire);
                        SetLayerImage(@"Speaker sb85.png", SystemChannelLayout.Layers.CenterSpeaker);
                        SetLayerImage(@"Wire C sb85 {0}.png", this.viewModel.RallarexSystemChannelLayout.CenterChannelNumber, SystemChannelLayout.Layers.CenterWireNumber);
                        SetLayerImage(@"Wire L sb85 {0}.png", this.viewModel.RallarexSystemChannelLayout.LeftChannelNumber, SystemChannelLayout.Layers.LeftWireNumber);
                        SetLayerImage(@"Wire R sb85 {0}.png", this.viewModel.RallarexSystemChannelLayout.RightChannelNumber, SystemChannelLayout.Layers.RightWireNumber);
                        SetLayerImage(@"Wire LS.png", SystemChannelLayout.Layers.LeftSideWire);
                        SetLayerImage(@"Wire LS {0}.png", this.viewModel.RallarexSystemChannelLayout.LeftSideChannelNumber, SystemChannelLayout.Layers.LeftSideWireNumber);
                        SetLayerImage(@"Wire LR.png", SystemChannelLayout.Layers.LeftRearWire);
                        SetLayerImage(@"Wire LR {0}.png", this.viewModel.RallarexSystemChannelLayout.LeftRearChannelNumber, SystemChannelLayout.Layers.LeftRearWireNumber);
                        SetLayerImage(@"Wire RR.png", SystemChannelLayout.Layers.RightRearWire);
                        SetLayerImage(@"Wire RR {0}.png", this.viewModel.RallarexSystemChannelLayout.RightRearChannelNumber, SystemChannelLayout.Layers.RightRearWireNumber);
                        SetLayerImage(@"Wire RS.png", SystemChannelLayout.Layers.RightSideWire);
                        SetLayerImage(@"Wire RS {0}.png", this.viewModel.RallarexSystemChannelLayout.RightSideChannelNumber, SystemChannelLayout.Layers.RightSideWireNumber);
                        SetLayerImage(@"Speaker LS sb25.png", SystemChannelLayout.Layers.LeftSideSpeaker);
                        SetLayerImage(@"Speaker RS sb25.png", SystemChannelLayout.Layers.RightSideSpeaker);
                        SetLayerImage(@"Speaker LR sb25.png", SystemChannelLayout.Layers.LeftRearSpeaker);
                        SetLayerImage(@"Speaker RR sb25.png", SystemChannelLayout.Layers.RightRearSpeaker);
                        break;   
                    // 7.1 is 7.0 plus the left sub. It also sets the Listener and Table layers
                    // again by name.
                    case "7.1":
                        SetLayerImage(@"Wire C sb85.png", SystemChannelLayout.Layers.CenterWire);
                        SetLayerImage(@"Wire L sb85.png", SystemChannelLayout.Layers.LeftWire);
                        SetLayerImage(@"Wire R sb85.png", SystemChannelLayout.Layers.RightWire);
                        SetLayerImage(@"Speaker sb85.png", SystemChannelLayout.Layers.CenterSpeaker);
                        SetLayerImage(@"Wire C sb85 {0}.png", this.viewModel.RallarexSystemChannelLayout.CenterChannelNumber, SystemChannelLayout.Layers.CenterWireNumber);
                        SetLayerImage(@"Wire L sb85 {0}.png", this.viewModel.RallarexSystemChannelLayout.LeftChannelNumber, SystemChannelLayout.Layers.LeftWireNumber);
                        SetLayerImage(@"Wire R sb85 {0}.png", this.viewModel.RallarexSystemChannelLayout.RightChannelNumber, SystemChannelLayout.Layers.RightWireNumber);
                        SetLayerImage(@"Wire LS.png", SystemChannelLayout.Layers.LeftSideWire);
                        SetLayerImage(@"Wire LS {0}.png", this.viewModel.RallarexSystemChannelLayout.LeftSideChannelNumber, SystemChannelLayout.Layers.LeftSideWireNumber);
                        SetLayerImage(@"Wire LR.png", SystemChannelLayout.Layers.LeftRearWire);
                        SetLayerImage(@"Wire LR {0}.png", this.viewModel.RallarexSystemChannelLayout.LeftRearChannelNumber, SystemChannelLayout.Layers.LeftRearWireNumber);
                        SetLayerImage(@"Wire Sub L {0}.png", this.viewModel.RallarexSystemChannelLayout.LeftSubChannelNumber, SystemChannelLayout.Layers.LeftSubWireNumber);
                        SetLayerImage(@"Wire Sub L.png", SystemChannelLayout.Layers.LeftSubWire);
                        // Sets the Listener layer again by name, with the same file CreatLayers
                        // already drew.
                        SetLayerImage(@"GUI Listener w Reflection.png", "Listener");
                        SetLayerImage(@"Wire RR.png", SystemChannelLayout.Layers.RightRearWire);
                        SetLayerImage(@"Wire RR {0}.png", this.viewModel.RallarexSystemChannelLayout.RightRearChannelNumber, SystemChannelLayout.Layers.RightRearWireNumber);
                        SetLayerImage(@"Wire RS.png", SystemChannelLayout.Layers.RightSideWire);
                        SetLayerImage(@"Wire RS {0}.png", this.viewModel.RallarexSystemChannelLayout.RightSideChannelNumber, SystemChannelLayout.Layers.RightSideWireNumber);
                        SetLayerImage(@"Speaker LS sb25.png", SystemChannelLayout.Layers.LeftSideSpeaker);
                        SetLayerImage(@"Speaker RS sb25.png", SystemChannelLayout.Layers.RightSideSpeaker);
                        SetLayerImage(@"Speaker LR sb25.png", SystemChannelLayout.Layers.LeftRearSpeaker);
                        SetLayerImage(@"Speaker RR sb25.png", SystemChannelLayout.Layers.RightRearSpeaker);
                        // As in 4.0, the Table layer is set again by name with the file it already
                        // shows.
                        SetLayerImage(@"GUI RALLAREX on Table.png", "Table");
                        SetLayerImage(@"Speaker sub12 L.png", SystemChannelLayout.Layers.LeftSub);
                        break;
                    // 7.2 is 7.0 plus left and right subs.
                    case "7.2":
                        SetLayerImage(@"Wire C sb85.png", SystemChannelLayout.Layers.CenterWire);
                        SetLayerImage(@"Wire L sb85.png", SystemChannelLayout.Layers.LeftWire);
                        SetLayerImage(@"Wire R sb85.png", SystemChannelLayout.Layers.RightWire);
                        SetLayerImage(@"Speaker sb85.png", SystemChannelLayout.Layers.CenterSpeaker);
                        SetLayerImage(@"Wire C sb85 {0}.png", this.viewModel.RallarexSystemChannelLayout.CenterChannelNumber, SystemChannelLayout.Layers.CenterWireNumber);
                        SetLayerImage(@"Wire L sb85 {0}.png", this.viewModel.RallarexSystemChannelLayout.LeftChannelNumber, SystemChannelLayout.Layers.LeftWireNumber);
                        SetLayerImage(@"Wire R sb85 {0}.png", this.viewModel.RallarexSystemChannelLayout.RightChannelNumber, SystemChannelLayout.Layers.RightWireNumber);
                        SetLayerImage(@"Wire LS.png", SystemChannelLayout.Layers.LeftSideWire);
                        SetLayerImage(@"Wire LS {0}.png", this.viewModel.RallarexSystemChannelLayout.LeftSideChannelNumber, SystemChannelLayout.Layers.LeftSideWireNumber);
                        SetLayerImage(@"Wire LR.png", SystemChannelLayout.Layers.LeftRearWire);
                        SetLayerImage(@"Wire LR {0}.png", this.viewModel.RallarexSystemChannelLayout.LeftRearChannelNumber, SystemChannelLayout.Layers.LeftRearWireNumber);
                        SetLayerImage(@"Wire Sub L {0}.png", this.viewModel.RallarexSystemChannelLayout.LeftSubChannelNumber, SystemChannelLayout.Layers.LeftSubWireNumber);
                        SetLayerImage(@"Wire Sub L.png", SystemChannelLayout.Layers.LeftSubWire);
                        SetLayerImage(@"Wire RR.png", SystemChannelLayout.Layers.RightRearWire);
                        SetLayerImage(@"Wire RR {0}.png", this.viewModel.RallarexSystemChannelLayout.RightRearChannelNumber, SystemChannelLayout.Layers.RightRearWireNumber);
                        SetLayerImage(@"Wire RS.png", SystemChannelLayout.Layers.RightSideWire);
                        SetLayerImage(@"Wire RS {0}.png", this.viewModel.RallarexSystemChannelLayout.RightSideChannelNumber, SystemChannelLayout.Layers.RightSideWireNumber);
                        SetLayerImage(@"Speaker LS sb25.png", SystemChannelLayout.Layers.LeftSideSpeaker);
                        SetLayerImage(@"Speaker RS sb25.png", SystemChannelLayout.Layers.RightSideSpeaker);
                        SetLayerImage(@"Speaker LR sb25.png", SystemChannelLayout.Layers.LeftRearSpeaker);
                        SetLayerImage(@"Speaker RR sb25.png", SystemChannelLayout.Layers.RightRearSpeaker);
                        SetLayerImage(@"Wire Sub R {0}.png", this.viewModel.RallarexSystemChannelLayout.RightSubChannelNumber, SystemChannelLayout.Layers.RightSubWireNumber);
                        SetLayerImage(@"Wire Sub R.png", SystemChannelLayout.Layers.RightSubWire);
                        SetLayerImage(@"Speaker sub12 R.png", SystemChannelLayout.Layers.RightSub);
                        SetLayerImage(@"Speaker sub12 L.png", SystemChannelLayout.Layers.LeftSub);
                        break;


                }
                // Each ChangeLcrImages call redraws the centre, left and right layers together.
                // When several front models are selected, the one applied last (the left model)
                // decides the picture. These calls also replace the front speaker and wire images
                // that the case above drew.
                if (this.RightModelSelect.SelectedItem != null)
                {
                    // ClearForm has already emptied any front combo the new layout disabled, so
                    // only combos still enabled can replace the case's front pictures. The cast
                    // relies on the items being ListBoxItems from the list loaders, with the
                    // trimmed key in Tag.
                    ListBoxItem item = (ListBoxItem)RightModelSelect.SelectedItem; 
                        this.ChangeLcrImages(item.Tag.ToString());
                }
                if (this.CenterModelSelect.SelectedItem != null)
                {
                    ListBoxItem item = (ListBoxItem)this.CenterModelSelect.SelectedItem; 
                    this.ChangeLcrImages(item.Tag.ToString());
                }
                if (this.LeftModelSelect.SelectedItem != null)
                {
                    ListBoxItem item = (ListBoxItem)LeftModelSelect.SelectedItem; 
                    this.ChangeLcrImages(item.Tag.ToString());
                }

            // Labels amplifier outputs 0 to 8 with the role wired to each. An output that no role
            // uses gets an empty code and stays blank.
            SetLayerImage(@"Output {0} 0.png", GetLocation(0), SystemChannelLayout.Layers.AmpOut0);
            // Outputs 0 to 2 are never bridged, so each always gets its own picture or a blank.
            SetLayerImage(@"Output {0} 1.png", GetLocation(1), SystemChannelLayout.Layers.AmpOut1);
            SetLayerImage(@"Output {0} 2.png", GetLocation(2), SystemChannelLayout.Layers.AmpOut2);

            // A bridged pair is drawn as one picture on the lower output's layer, and the upper
            // output's layer stays blank from ResetImages. For example, with 3 and 4 bridged and
            // the left rear on channel 3, AmpOut3 shows "Output LR 3-4.png" and AmpOut4 shows
            // nothing.
            if (viewModel.RallarexSystemChannelLayout.IsBridged34)
            {
                SetLayerImage(@"Output {0} 3-4.png", GetLocation(3), SystemChannelLayout.Layers.AmpOut3);
            }
            else
            {
                SetLayerImage(@"Output {0} 3.png", GetLocation(3), SystemChannelLayout.Layers.AmpOut3);
                SetLayerImage(@"Output {0} 4.png", GetLocation(4), SystemChannelLayout.Layers.AmpOut4);
            }

            // Outputs 5 and 6 follow the same rule: when they are bridged, AmpOut5 shows the pair
            // and AmpOut6 stays blank.
            if (viewModel.RallarexSystemChannelLayout.IsBridged56)
            {
                SetLayerImage(@"Output {0} 5-6.png", GetLocation(5), SystemChannelLayout.Layers.AmpOut5);
            }
            else
            {
                SetLayerImage(@"Output {0} 5.png", GetLocation(5), SystemChannelLayout.Layers.AmpOut5);
                SetLayerImage(@"Output {0} 6.png", GetLocation(6), SystemChannelLayout.Layers.AmpOut6);
            }

            // Outputs 7 and 8 follow the same rule, with the pair drawn on AmpOut7.
            if (viewModel.RallarexSystemChannelLayout.IsBridged78)
            {
                SetLayerImage(@"Output {0} 7-8.png", GetLocation(7), SystemChannelLayout.Layers.AmpOut7);
            }
            else
            {
                SetLayerImage(@"Output {0} 7.png", GetLocation(7), SystemChannelLayout.Layers.AmpOut7);
                SetLayerImage(@"Output {0} 8.png", GetLocation(8), SystemChannelLayout.Layers.AmpOut8);
            }

            // Inputs run from 1 to 8; there is no input 0. They are looked up as inputs, so every
            // sub channel shows as LFE here rather than S1, S2 or S3.
            SetLayerImage(@"Input {0} 1.png", GetLocation(1, true), SystemChannelLayout.Layers.AmpIn1);
            SetLayerImage(@"Input {0} 2.png", GetLocation(2, true), SystemChannelLayout.Layers.AmpIn2);
            SetLayerImage(@"Input {0} 3.png", GetLocation(3, true), SystemChannelLayout.Layers.AmpIn3);
            SetLayerImage(@"Input {0} 4.png", GetLocation(4, true), SystemChannelLayout.Layers.AmpIn4);
            SetLayerImage(@"Input {0} 5.png", GetLocation(5, true), SystemChannelLayout.Layers.AmpIn5);
            SetLayerImage(@"Input {0} 6.png", GetLocation(6, true), SystemChannelLayout.Layers.AmpIn6);
            SetLayerImage(@"Input {0} 7.png", GetLocation(7, true), SystemChannelLayout.Layers.AmpIn7);
            SetLayerImage(@"Input {0} 8.png", GetLocation(8, true), SystemChannelLayout.Layers.AmpIn8);
            // Bridge LEDs are only set when a pair is bridged. An unbridged pair relies on
            // ResetImages having cleared its LED.
            if (viewModel.RallarexSystemChannelLayout.IsBridged34)
            {
                SetLayerImage(@"AmpLedBridged3-4.png", SystemChannelLayout.Layers.AmpLedBridged34);
            }
            if (viewModel.RallarexSystemChannelLayout.IsBridged56)
            {
                SetLayerImage(@"AmpLedBridged5-6.png", SystemChannelLayout.Layers.AmpLedBridged56);
            }
            if (viewModel.RallarexSystemChannelLayout.IsBridged78)
            {
                SetLayerImage(@"AmpLedBridged7-8.png", SystemChannelLayout.Layers.AmpLedBridged78);
            }
            

            // The change is signalled once, after every layer for the layout has been set.
            viewModel.SignalChange();

            }));

        }

        /// <summary>
        /// Output lookup. Subs give S1, S2 or S3.
        /// </summary>
        private string GetLocation(int channelNumber)
        {
            return GetLocation(channelNumber,false);
        }

        /// <summary>
        /// Maps an amplifier channel number to the location code used in terminal image names.
        /// Roles are tried in a fixed order: left, right, centre, left and right rear, left and
        /// right side, left and right top, then the three subs. The first role with that number
        /// wins, so if two roles share a channel, the earlier one is shown. Subs give S1, S2 and S3
        /// for outputs and LFE for inputs. For example, with LeftSubChannelNumber 5, output 5 reads
        /// "S1" and input 5 reads "LFE". No match gives an empty string, and the caller then clears
        /// that terminal.
        /// </summary>
        private string GetLocation(int channelNumber, bool isInput)
        {
            // Returned only when no role below has this number.
            string location = "";
            // Terminals passed in run from 0 to 8, so a role whose number is negative never
            // matches and never claims a terminal.
            if (this.viewModel.RallarexSystemChannelLayout.LeftChannelNumber == channelNumber)
            {
                return "L";
            }
            if (this.viewModel.RallarexSystemChannelLayout.RightChannelNumber == channelNumber)
            {
                return "R";
            }
            if (this.viewModel.RallarexSystemChannelLayout.CenterChannelNumber == channelNumber)
            {
                return "C";
            }
            if (this.viewModel.RallarexSystemChannelLayout.LeftRearChannelNumber == channelNumber)
            {
                return "LR";
            }
            if (this.viewModel.RallarexSystemChannelLayout.RightRearChannelNumber == channelNumber)
            {
                return "RR";
            }
            if (this.viewModel.RallarexSystemChannelLayout.LeftSideChannelNumber == channelNumber)
            {
                return "LS";
            }
            if (this.viewModel.RallarexSystemChannelLayout.RightSideChannelNumber == channelNumber)
            {
                return "RS";
            }
            if (this.viewModel.RallarexSystemChannelLayout.LeftTopChannelNumber == channelNumber)
            {
                return "LT";
            }
            if (this.viewModel.RallarexSystemChannelLayout.RightTopChannelNumber == channelNumber)
            {
                return "RT";
            }
            // Subs are tested last. A sub that shares its number with a main speaker role is shown
            // as that speaker, not as S1, S2, S3 or LFE.
            if (this.viewModel.RallarexSystemChannelLayout.LeftSubChannelNumber == channelNumber)
            {
                if(isInput)
                    return "LFE";
                return "S1";
            }
            if (this.viewModel.RallarexSystemChannelLayout.RightSubChannelNumber == channelNumber)
            {
                if (isInput)
                    return "LFE";
                return "S2";
            }

            if (this.viewModel.RallarexSystemChannelLayout.RearSubChannelNumber == channelNumber)
            {
                if (isInput)
                    return "LFE";
                return "S3";
            }


            return location;


        }

        /// <summary>
        /// Builds every picture layer once, each starting with no image. Children of a Grid draw in
        /// the order they were added, so the call order is the stacking order inside each canvas: a
        /// layer added later covers the ones before it, and moving a call changes what overlaps
        /// what. Room layers go to the room canvas. LED, input and output layers go to the
        /// amplifier canvas.
        /// </summary>
        private void CreatLayers()
        {
            // Background is added first, so every other room layer draws over it.
            AddLayer(null, SystemChannelLayout.Layers.Background);
            AddLayer(null, SystemChannelLayout.Layers.LeftRearSpeaker);
            AddLayer(null, SystemChannelLayout.Layers.LeftSideWire);
            AddLayer(null, SystemChannelLayout.Layers.LeftSideWireNumber);
            AddLayer(null, SystemChannelLayout.Layers.LeftTopWire);
            AddLayer(null, SystemChannelLayout.Layers.LeftTopWireNumber);
            AddLayer(null, SystemChannelLayout.Layers.RightRearSpeaker);
            AddLayer(null, SystemChannelLayout.Layers.LeftRearWire);
            AddLayer(null, SystemChannelLayout.Layers.LeftRearWireNumber);
            AddLayer(null, SystemChannelLayout.Layers.LeftWire);
            // Listener sits above the rear speakers and the side, top, rear and left wire layers
            // added before it. It sits below the layers added after it, such as the right and
            // centre wires and the front speakers.
            AddLayer(null, SystemChannelLayout.Layers.Listener);
            AddLayer(null, SystemChannelLayout.Layers.RightWire);
            AddLayer(null, SystemChannelLayout.Layers.CenterWire);
            AddLayer(null, SystemChannelLayout.Layers.CenterSpeaker);
            AddLayer(null, SystemChannelLayout.Layers.LeftWireNumber);
            AddLayer(null, SystemChannelLayout.Layers.RightWireNumber);
            AddLayer(null, SystemChannelLayout.Layers.CenterWireNumber);
            AddLayer(null, SystemChannelLayout.Layers.LeftSpeaker);
            AddLayer(null, SystemChannelLayout.Layers.LeftTopSpeaker);
            AddLayer(null, SystemChannelLayout.Layers.LeftSubWire);
            AddLayer(null, SystemChannelLayout.Layers.LeftSubWireNumber);
            AddLayer(null, SystemChannelLayout.Layers.LeftSub);
            AddLayer(null, SystemChannelLayout.Layers.RearSub);
            AddLayer(null, SystemChannelLayout.Layers.RearSubWire);
            AddLayer(null, SystemChannelLayout.Layers.RearSubWireNumber);
            AddLayer(null, SystemChannelLayout.Layers.RightRearWire);
            AddLayer(null, SystemChannelLayout.Layers.RightRearWireNumber);
            AddLayer(null, SystemChannelLayout.Layers.RightSideSpeaker);
            AddLayer(null, SystemChannelLayout.Layers.RightSideWire);
            AddLayer(null, SystemChannelLayout.Layers.RightSideWireNumber);
            AddLayer(null, SystemChannelLayout.Layers.RightSubWire);
            AddLayer(null, SystemChannelLayout.Layers.RightSubWireNumber);
            AddLayer(null, SystemChannelLayout.Layers.RightSpeaker);
            AddLayer(null, SystemChannelLayout.Layers.LeftSideSpeaker);
            AddLayer(null, SystemChannelLayout.Layers.CenterSubWire);
            AddLayer(null, SystemChannelLayout.Layers.CenterSubWireNumber);
            // TV and Table come after most speaker and wire layers, so they cover them. The right
            // top wire, centre sub, right top wire number, right top speaker and right sub are
            // added later and draw over the table.
            AddLayer(null, SystemChannelLayout.Layers.TV);
            AddLayer(null, SystemChannelLayout.Layers.Table);
            AddLayer(null, SystemChannelLayout.Layers.RightTopWire);
            AddLayer(null, SystemChannelLayout.Layers.CenterSub);
            AddLayer(null, SystemChannelLayout.Layers.RightTopWireNumber);
            AddLayer(null, SystemChannelLayout.Layers.RightTopSpeaker);
            AddLayer(null, SystemChannelLayout.Layers.RightSub);

            // Adding these three through AddLayer also hands their images to the view model.
            AddLayer(null, SystemChannelLayout.Layers.AmpLedPower, true);
            AddLayer(null, SystemChannelLayout.Layers.AmpLedDsp, true);
            AddLayer(null, SystemChannelLayout.Layers.AmpLedStandby, true);
            // Bridge LEDs stay blank until SystemLayoutSelected finds a bridged pair.
            AddLayer(null, SystemChannelLayout.Layers.AmpLedBridged34, true);
            AddLayer(null, SystemChannelLayout.Layers.AmpLedBridged56, true);
            AddLayer(null, SystemChannelLayout.Layers.AmpLedBridged78, true);

            // Eight input layers, numbered 1 to 8 to match the inputs SystemLayoutSelected labels.
            AddLayer(null, SystemChannelLayout.Layers.AmpIn1, true);
            AddLayer(null, SystemChannelLayout.Layers.AmpIn2, true);
            AddLayer(null, SystemChannelLayout.Layers.AmpIn3, true);
            AddLayer(null, SystemChannelLayout.Layers.AmpIn4, true);
            AddLayer(null, SystemChannelLayout.Layers.AmpIn5, true);
            AddLayer(null, SystemChannelLayout.Layers.AmpIn6, true);
            AddLayer(null, SystemChannelLayout.Layers.AmpIn7, true);
            AddLayer(null, SystemChannelLayout.Layers.AmpIn8, true);
            
            // Nine output layers, 0 to 8. Output 0 has a layer here even though inputs start at 1.
            AddLayer(null, SystemChannelLayout.Layers.AmpOut0, true);
            AddLayer(null, SystemChannelLayout.Layers.AmpOut1, true);
            AddLayer(null, SystemChannelLayout.Layers.AmpOut2, true);
            AddLayer(null, SystemChannelLayout.Layers.AmpOut3, true);
            AddLayer(null, SystemChannelLayout.Layers.AmpOut4, true);
            AddLayer(null, SystemChannelLayout.Layers.AmpOut5, true);
            AddLayer(null, SystemChannelLayout.Layers.AmpOut6, true);
            AddLayer(null, SystemChannelLayout.Layers.AmpOut7, true);
            AddLayer(null, SystemChannelLayout.Layers.AmpOut8, true);

            // The disconnect banner is added after the room layers so it draws over them. Its
            // visibility follows IsDisconnectTextVisible on the data context it inherits from the
            // window. It is not an Image, so the layer lookups pass over it.
            Label label = new Label();
            label.Foreground = new SolidColorBrush(Colors.LightGray);
            label.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            label.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            label.SetBinding(UIElement.VisibilityProperty, "IsDisconnectTextVisible");
            // The spacing between letters is part of the text itself.
            label.Content = "-   D   I   S   C   O   N   N   E   C   T   E   D   -";
            label.FontSize = 40.0;
            label.Margin = new Thickness(0, 4, 0, 0);
            label.FontStretch = System.Windows.FontStretches.ExtraExpanded;
            this.RoomCanvas.Children.Add(label);

            // The fixed scene is drawn once, here. ResetImages never clears these four layers, so
            // they stay through every layout change.
            SetLayerImage(@"GUI Background w TV.png", SystemChannelLayout.Layers.Background);
            SetLayerImage(@"GUI RALLAREX on Table.png", SystemChannelLayout.Layers.Table);
            SetLayerImage(@"GUI Listener w Reflection.png", SystemChannelLayout.Layers.Listener);
            SetLayerImage(@"GUI TV.png", SystemChannelLayout.Layers.TV);

        }

        /// <summary>
        /// Blanks every layer a layout can set, including the bridge LEDs. It leaves the
        /// background, table, listener and TV layers alone, as well as the power, DSP and standby
        /// LEDs.
        /// </summary>
        private void ResetImages()
        {
            // Each call goes through the name-based SetLayerImage, which does not check for a
            // missing layer, so this method may run only after CreatLayers.
            SetLayerImage(null, SystemChannelLayout.Layers.LeftRearSpeaker);
            SetLayerImage(null, SystemChannelLayout.Layers.LeftSideWire);
            SetLayerImage(null, SystemChannelLayout.Layers.LeftSideWireNumber);
            SetLayerImage(null, SystemChannelLayout.Layers.LeftTopWire);
            SetLayerImage(null, SystemChannelLayout.Layers.LeftTopWireNumber);
            SetLayerImage(null, SystemChannelLayout.Layers.RightRearSpeaker);
            SetLayerImage(null, SystemChannelLayout.Layers.LeftRearWire);
            SetLayerImage(null, SystemChannelLayout.Layers.LeftRearWireNumber);
            SetLayerImage(null, SystemChannelLayout.Layers.LeftWire);
            SetLayerImage(null, SystemChannelLayout.Layers.LeftWireNumber);
            SetLayerImage(null, SystemChannelLayout.Layers.RightWire);
            SetLayerImage(null, SystemChannelLayout.Layers.RightWireNumber);
            SetLayerImage(null, SystemChannelLayout.Layers.CenterWire);
            SetLayerImage(null, SystemChannelLayout.Layers.CenterWireNumber);
            SetLayerImage(null, SystemChannelLayout.Layers.LeftSpeaker);
            SetLayerImage(null, SystemChannelLayout.Layers.LeftTopSpeaker);
            SetLayerImage(null, SystemChannelLayout.Layers.LeftSubWire);
            SetLayerImage(null, SystemChannelLayout.Layers.LeftSubWireNumber);
            SetLayerImage(null, SystemChannelLayout.Layers.LeftSub);
            SetLayerImage(null, SystemChannelLayout.Layers.RearSub);
            SetLayerImage(null, SystemChannelLayout.Layers.RearSubWire);
            SetLayerImage(null, SystemChannelLayout.Layers.RearSubWireNumber);
            SetLayerImage(null, SystemChannelLayout.Layers.RightRearWire);
            SetLayerImage(null, SystemChannelLayout.Layers.RightRearWireNumber);
            SetLayerImage(null, SystemChannelLayout.Layers.RightSideSpeaker);
            SetLayerImage(null, SystemChannelLayout.Layers.RightSideWire);
            SetLayerImage(null, SystemChannelLayout.Layers.RightSideWireNumber);
            SetLayerImage(null, SystemChannelLayout.Layers.RightSubWire);
            SetLayerImage(null, SystemChannelLayout.Layers.RightSubWireNumber);
            SetLayerImage(null, SystemChannelLayout.Layers.RightSub);
            SetLayerImage(null, SystemChannelLayout.Layers.RightSpeaker);
            SetLayerImage(null, SystemChannelLayout.Layers.LeftSideSpeaker);
            // CenterSpeaker is cleared here, so a layout that never sets it, such as 2.0 or 4.0,
            // shows no centre speaker.
            SetLayerImage(null, SystemChannelLayout.Layers.CenterSpeaker);
            SetLayerImage(null, SystemChannelLayout.Layers.CenterSubWire);
            SetLayerImage(null, SystemChannelLayout.Layers.CenterSubWireNumber);
            SetLayerImage(null, SystemChannelLayout.Layers.RightTopWire);
            SetLayerImage(null, SystemChannelLayout.Layers.CenterSub);
            SetLayerImage(null, SystemChannelLayout.Layers.RightTopWireNumber);
            SetLayerImage(null, SystemChannelLayout.Layers.RightTopSpeaker);

            // The input, output and bridge LED layers live on the amplifier canvas and are reached
            // by the same name lookup.
            SetLayerImage(null, SystemChannelLayout.Layers.AmpIn1);
            SetLayerImage(null, SystemChannelLayout.Layers.AmpIn2);
            SetLayerImage(null, SystemChannelLayout.Layers.AmpIn3);
            SetLayerImage(null, SystemChannelLayout.Layers.AmpIn4);
            SetLayerImage(null, SystemChannelLayout.Layers.AmpIn5);
            SetLayerImage(null, SystemChannelLayout.Layers.AmpIn6);
            SetLayerImage(null, SystemChannelLayout.Layers.AmpIn7);
            SetLayerImage(null, SystemChannelLayout.Layers.AmpIn8);

            SetLayerImage(null, SystemChannelLayout.Layers.AmpOut0);
            SetLayerImage(null, SystemChannelLayout.Layers.AmpOut1);
            SetLayerImage(null, SystemChannelLayout.Layers.AmpOut2);
            SetLayerImage(null, SystemChannelLayout.Layers.AmpOut3);
            SetLayerImage(null, SystemChannelLayout.Layers.AmpOut4);
            SetLayerImage(null, SystemChannelLayout.Layers.AmpOut5);
            SetLayerImage(null, SystemChannelLayout.Layers.AmpOut6);
            SetLayerImage(null, SystemChannelLayout.Layers.AmpOut7);
            SetLayerImage(null, SystemChannelLayout.Layers.AmpOut8);


            SetLayerImage(null, SystemChannelLayout.Layers.AmpLedBridged34);
            SetLayerImage(null, SystemChannelLayout.Layers.AmpLedBridged56);
            SetLayerImage(null, SystemChannelLayout.Layers.AmpLedBridged78);
        
        }

        /// <summary>
        /// The button's Content, for example "5.1.2", is the layout key used by checkTB,
        /// SystemLayoutSelected and uncheckTB. Content and the case labels must stay identical
        /// strings.
        /// </summary>
        private void SystemType_Checked(object sender, RoutedEventArgs e)
        {
            // The sender must be a ToggleButton; any other type throws InvalidCastException.
            ToggleButton tb = (ToggleButton)sender;

            // On the window's own thread, Invoke runs the action at once. This handler therefore
            // does not return until the progress window opened by SystemTypeActivate has closed.
            this.Dispatcher.Invoke(new Action(() =>
            {
                string systemType = tb.Content.ToString();
                SystemTypeActivate(systemType);
            }));
        }

        /// <summary>
        /// Fires for every layout button that goes off, including each one that checkTB unchecks
        /// when another layout is picked. Each one turns its LED off and blanks all layout layers.
        /// </summary>
        private void SystemType_Unchecked(object sender, RoutedEventArgs e)
        {
            // There is no Dispatcher call here. Unchecked is raised on the window's thread,
            // including when checkTB unchecks buttons from inside its own Invoke.
            ToggleButton tb = (ToggleButton)sender;
            string systemType = tb.Content.ToString();
            SystemTypeDectivate(systemType);
        }

        /// <summary>
        /// Runs the action behind a modal progress window owned by this window. ShowDialog blocks,
        /// so this method returns only after the progress window closes.
        /// </summary>
        public void ShowSimpleProgress(string messageToDisplay, Action actionToPerform)
        {
            // SimpleProgress wraps the action, and the progress window receives it together with
            // the message to show.
            SimpleProgress taskPerformer = new SimpleProgress(actionToPerform);
            LocatingDeviceWindow waitShow = new LocatingDeviceWindow(messageToDisplay, taskPerformer);
            waitShow.ShowInTaskbar = false;
            // The owner is set twice: first as a Win32 handle taken from the view model's
            // mainWindowHandle, then as this WPF window a few lines below.
            new System.Windows.Interop.WindowInteropHelper(waitShow).Owner = this.viewModel.mainWindowHandle;
            waitShow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            waitShow.Owner = this;
            waitShow.ShowDialog();
        }

        /// <summary>
        /// Loads the left/right list that suits the current mode, checks the chosen button, draws
        /// the layout, and closes the Sub Trim window if the layout has no first sub.
        /// </summary>
        public void SystemTypeActivate(string systemType)
        {
            ShowSimpleProgress("Loading configuration...", new Action(() =>
            {
                // Both loaders return at once when their list is already in place, so this call
                // only swaps lists when the mode has changed.
                if (viewModel.IsMusic)
                {
                    LoadMusicChannelList();
                }
                else
                {
                    LoadLeftandRightChannelList();
                }
                // checkTB marks the button, unchecks the others and then calls
                // SystemLayoutSelected, so the sub check below runs after the new layout is set
                // and drawn.
                checkTB(systemType);
                // Closing the trim window raises its Closed handler, which clears _GainInstance.
                if (!viewModel.HasSub1 && _GainInstance != null)
                {
                    _GainInstance.Close();      
                }
                // Adds a fixed one-second wait at the end of every layout change.
                System.Threading.Thread.Sleep(1000);
            }));
        }

        /// <summary>
        /// Only turns the LED off and blanks the layers. The layout stored in the view model is
        /// left as it was until another layout is applied.
        /// </summary>
        public void SystemTypeDectivate(String systemType)
        {
            // uncheckTB turns the LED off. For an unknown key it changes no LED, but ResetImages
            // still blanks every layout layer.
            uncheckTB(systemType);
            ResetImages();
        }


        private void checkTB(string systemType)
        {
            // Setting IsChecked to true on a button that is already on raises no Checked event,
            // because the value does not change. The button that started this call is left as it
            // is.
            this.Dispatcher.Invoke(new Action(() =>
            {
                switch (systemType)
                {
                    case "2.0":
                        SystemType2_0_Image.Source = new BitmapImage(new Uri(@"pack://application:,,,/PRO.SoundTools;component/Resources/ButtonLedOn.PNG"));
                        SystemType2_0.IsChecked = true;
                        break;
                    case "2.1":
                        SystemType2_1_Image.Source = new BitmapImage(new Uri(@"pack://application:,,,/PRO.SoundTools;component/Resources/ButtonLedOn.PNG"));
                        SystemType2_1.IsChecked = true;
                        break;
                    case "2.2":
                        SystemType2_2_Image.Source = new BitmapImage(new Uri(@"pack://application:,,,/PRO.SoundTools;component/Resources/ButtonLedOn.PNG"));
                        SystemType2_2.IsChecked = true;
                        break;
                    case "3.0":
                        SystemType3_0_Image.Source = new BitmapImage(new Uri(@"pack://application:,,,/PRO.SoundTools;component/Resources/ButtonLedOn.PNG"));
                        SystemType3_0.IsChecked = true;
                        break;
                    case "3.1":
                        SystemType3_1_Image.Source = new BitmapImage(new Uri(@"pack://application:,,,/PRO.SoundTools;component/Resources/ButtonLedOn.PNG"));
                        SystemType3_1.IsChecked = true;
                        break;
                    case "3.2":
                        SystemType3_2.IsChecked = true;
                        SystemType3_2_Image.Source = new BitmapImage(new Uri(@"pack://application:,,,/PRO.SoundTools;component/Resources/ButtonLedOn.PNG"));
                        break;
                    case "3.3":
                        SystemType3_3.IsChecked = true;
                        SystemType3_3_Image.Source = new BitmapImage(new Uri(@"pack://application:,,,/PRO.SoundTools;component/Resources/ButtonLedOn.PNG"));
                        break;
                    case "4.0":
                        SystemType4_0.IsChecked = true;
                        SystemType4_0_Image.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"pack://application:,,,/PRO.SoundTools;component/Resources/ButtonLedOn.PNG"));
                        break;
                    case "4.1":
                        SystemType4_1.IsChecked = true;
                        SystemType4_1_Image.Source = new BitmapImage(new Uri(@"pack://application:,,,/PRO.SoundTools;component/Resources/ButtonLedOn.PNG"));
                        break;
                    case "4.2":
                        SystemType4_2.IsChecked = true;
                        SystemType4_2_Image.Source = new BitmapImage(new Uri(@"pack://application:,,,/PRO.SoundTools;component/Resources/ButtonLedOn.PNG"));
                        break;
                    case "4.3":
                        SystemType4_3.IsChecked = true;
                        SystemType4_3_Image.Source = new BitmapImage(new Uri(@"pack://application:,,,/PRO.SoundTools;component/Resources/ButtonLedOn.PNG"));
                        break;
                    case "4.1.2":
                        SystemType4_1_2_Image.Source = new BitmapImage(new Uri(@"pack://application:,,,/PRO.SoundTools;component/Resources/ButtonLedOn.PNG"));
                        SystemType4_1_2.IsChecked = true;
                        break;
                    case "4.2.2":
                        SystemType4_2_2_Image.Source = new BitmapImage(new Uri(@"pack://application:,,,/PRO.SoundTools;component/Resources/ButtonLedOn.PNG"));
                        SystemType4_2_2.IsChecked = true;
                        break;
                    case "4.3.2":
                        SystemType4_3_2_Image.Source = new BitmapImage(new Uri(@"pack://application:,,,/PRO.SoundTools;component/Resources/ButtonLedOn.PNG"));
                        SystemType4_3_2.IsChecked = true;
                        break;
                    case "5.0":
                        SystemType5_0_Image.Source = new BitmapImage(new Uri(@"pack://application:,,,/PRO.SoundTools;component/Resources/ButtonLedOn.PNG"));
                        SystemType5_0.IsChecked = true;
                        break;
                    case "5.1":
                        SystemType5_1_Image.Source = new BitmapImage(new Uri(@"pack://application:,,,/PRO.SoundTools;component/Resources/ButtonLedOn.PNG"));
                        SystemType5_1.IsChecked = true;
                        break;
                    case "5.2":
                        SystemType5_2_Image.Source = new BitmapImage(new Uri(@"pack://application:,,,/PRO.SoundTools;component/Resources/ButtonLedOn.PNG"));
                        SystemType5_2.IsChecked = true;
                        break;
                    case "5.3":
                        SystemType5_3_Image.Source = new BitmapImage(new Uri(@"pack://application:,,,/PRO.SoundTools;component/Resources/ButtonLedOn.PNG"));
                        SystemType5_3.IsChecked = true;
                        break;
                    case "5.1.2":
                        SystemType5_1_2_Image.Source = new BitmapImage(new Uri(@"pack://application:,,,/PRO.SoundTools;component/Resources/ButtonLedOn.PNG"));
                        SystemType5_1_2.IsChecked = true;
                        break;
                    case "5.2.2":
                        SystemType5_2_2_Image.Source = new BitmapImage(new Uri(@"pack://application:,,,/PRO.SoundTools;component/Resources/ButtonLedOn.PNG"));
                        SystemType5_2_2.IsChecked = true;
                        break;
                    case "7.0":
                        SystemType7_0_Image.Source = new BitmapImage(new Uri(@"pack://application:,,,/PRO.SoundTools;component/Resources/ButtonLedOn.PNG"));
                        SystemType7_0.IsChecked = true;
                        break;
                    case "7.1":
                        SystemType7_1_Image.Source = new BitmapImage(new Uri(@"pack://application:,,,/PRO.SoundTools;component/Resources/ButtonLedOn.PNG"));
                        SystemType7_1.IsChecked = true;
                        break;
                    case "7.2":
                        SystemType7_2_Image.Source = new BitmapImage(new Uri(@"pack://application:,,,/PRO.SoundTools;component/Resources/ButtonLedOn.PNG"));
                        SystemType7_2.IsChecked = true;
                        break;


                }

                // Unchecking every other button keeps exactly one layout checked. Each button that
                // was on raises SystemType_Unchecked, which turns its LED off and clears all
                // layout layers. Only the chosen LED is switched on above; the others go off
                // through their own Unchecked handlers, not here.
                if (systemType != "2.0")
                    SystemType2_0.IsChecked = false;
                if (systemType != "2.1")
                    SystemType2_1.IsChecked = false;
                if (systemType != "2.2")
                    SystemType2_2.IsChecked = false;
                if (systemType != "3.0")
                    SystemType3_0.IsChecked = false;
                if (systemType != "3.1")
                    SystemType3_1.IsChecked = false;
                if (systemType != "3.2")
                    SystemType3_2.IsChecked = false;
                if (systemType != "3.3")
                    SystemType3_3.IsChecked = false;
                if (systemType != "4.0")
                    SystemType4_0.IsChecked = false;
                if (systemType != "4.1")
                    SystemType4_1.IsChecked = false;
                if (systemType != "4.2")
                    SystemType4_2.IsChecked = false;
                if (systemType != "4.3")
                    SystemType4_3.IsChecked = false;
                if (systemType != "4.1.2")
                    SystemType4_1_2.IsChecked = false;
                if (systemType != "4.2.2")
                    SystemType4_2_2.IsChecked = false;
                if (systemType != "4.3.2")
                    SystemType4_3_2.IsChecked = false;
                if (systemType != "5.0")
                    SystemType5_0.IsChecked = false;
                if (systemType != "5.1")
                    SystemType5_1.IsChecked = false;
                if (systemType != "5.2")
                    SystemType5_2.IsChecked = false;
                if (systemType != "5.3")
                    SystemType5_3.IsChecked = false;
                if (systemType != "5.1.2")
                    SystemType5_1_2.IsChecked = false;
                if (systemType != "5.2.2")
                    SystemType5_2_2.IsChecked = false;
                if (systemType != "7.0")
                    SystemType7_0.IsChecked = false;
                if (systemType != "7.1")
                    SystemType7_1.IsChecked = false;
                if (systemType != "7.2")
                    SystemType7_2.IsChecked = false;

            }));
            // Drawing comes after the unchecking on purpose. Each Unchecked handler blanks every
            // layout layer through ResetImages, so if the layout were drawn first, unchecking the
            // previous button would wipe the new picture straight away.
            SystemLayoutSelected(systemType);
        }

        /// <summary>
        /// Turns a layout button's LED off. An unknown key leaves every LED unchanged.
        /// </summary>
        private void uncheckTB(string systemType)
        {
            // Runs on the caller's thread with no Dispatcher call, unlike checkTB.
            switch (systemType)
            {
                case "2.0":
                    SystemType2_0_Image.Source = new BitmapImage(new Uri(@"pack://application:,,,/PRO.SoundTools;component/Resources/ButtonLedOff.PNG"));
                    break;
                case "2.1":
                    SystemType2_1_Image.Source = new BitmapImage(new Uri(@"pack://application:,,,/PRO.SoundTools;component/Resources/ButtonLedOff.PNG"));
                    break;
                case "2.2":
                    SystemType2_2_Image.Source = new BitmapImage(new Uri(@"pack://application:,,,/PRO.SoundTools;component/Resources/ButtonLedOff.PNG"));
                    break;
                case "3.0":
                    SystemType3_0_Image.Source = new BitmapImage(new Uri(@"pack://application:,,,/PRO.SoundTools;component/Resources/ButtonLedOff.PNG"));
                    break;
                case "3.1":
                    SystemType3_1_Image.Source = new BitmapImage(new Uri(@"pack://application:,,,/PRO.SoundTools;component/Resources/ButtonLedOff.PNG"));
                    break;
                case "3.2":
                    SystemType3_2_Image.Source = new BitmapImage(new Uri(@"pack://application:,,,/PRO.SoundTools;component/Resources/ButtonLedOff.PNG"));
                    break;
                case "3.3":
                    SystemType3_3_Image.Source = new BitmapImage(new Uri(@"pack://application:,,,/PRO.SoundTools;component/Resources/ButtonLedOff.PNG"));
                    break;
                case "4.0":
                    SystemType4_0_Image.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"pack://application:,,,/PRO.SoundTools;component/Resources/ButtonLedOff.PNG"));
                    break;
                case "4.1":
                    SystemType4_1_Image.Source = new BitmapImage(new Uri(@"pack://application:,,,/PRO.SoundTools;component/Resources/ButtonLedOff.PNG"));
                    break;
                case "4.2":
                    SystemType4_2_Image.Source = new BitmapImage(new Uri(@"pack://application:,,,/PRO.SoundTools;component/Resources/ButtonLedOff.PNG"));
                    break;
                case "4.3":
                    SystemType4_3_Image.Source = new BitmapImage(new Uri(@"pack://application:,,,/PRO.SoundTools;component/Resources/ButtonLedOff.PNG"));
                    break;
                case "4.1.2":
                    SystemType4_1_2_Image.Source = new BitmapImage(new Uri(@"pack://application:,,,/PRO.SoundTools;component/Resources/ButtonLedOff.PNG"));
                    break;
                case "4.2.2":
                    SystemType4_2_2_Image.Source = new BitmapImage(new Uri(@"pack://application:,,,/PRO.SoundTools;component/Resources/ButtonLedOff.PNG"));
                    break;
                case "4.3.2":
                    SystemType4_3_2_Image.Source = new BitmapImage(new Uri(@"pack://application:,,,/PRO.SoundTools;component/Resources/ButtonLedOff.PNG"));
                    break;
                case "5.0":
                    SystemType5_0_Image.Source = new BitmapImage(new Uri(@"pack://application:,,,/PRO.SoundTools;component/Resources/ButtonLedOff.PNG"));
                    break;
                case "5.1":
                    SystemType5_1_Image.Source = new BitmapImage(new Uri(@"pack://application:,,,/PRO.SoundTools;component/Resources/ButtonLedOff.PNG"));
                    break;
                case "5.2":
                    SystemType5_2_Image.Source = new BitmapImage(new Uri(@"pack://application:,,,/PRO.SoundTools;component/Resources/ButtonLedOff.PNG"));
                    break;
                case "5.3":
                    SystemType5_3_Image.Source = new BitmapImage(new Uri(@"pack://application:,,,/PRO.SoundTools;component/Resources/ButtonLedOff.PNG"));
                    break;
                case "5.1.2":
                    SystemType5_1_2_Image.Source = new BitmapImage(new Uri(@"pack://application:,,,/PRO.SoundTools;component/Resources/ButtonLedOff.PNG"));
                    break;
                case "5.2.2":
                    SystemType5_2_2_Image.Source = new BitmapImage(new Uri(@"pack://application:,,,/PRO.SoundTools;component/Resources/ButtonLedOff.PNG"));
                    break;
                case "7.0":
                    SystemType7_0_Image.Source = new BitmapImage(new Uri(@"pack://application:,,,/PRO.SoundTools;component/Resources/ButtonLedOff.PNG"));
                    break;
                case "7.1":
                    SystemType7_1_Image.Source = new BitmapImage(new Uri(@"pack://application:,,,/PRO.SoundTools;component/Resources/ButtonLedOff.PNG"));
                    break;
                case "7.2":
                    SystemType7_2_Image.Source = new BitmapImage(new Uri(@"pack://application:,,,/PRO.SoundTools;component/Resources/ButtonLedOff.PNG"));
                    break;

            }
        }

        /// <summary>
        /// Redraws centre, left and right for the chosen model. The key "sb25", or any known
        /// speaker that is not a soundbar, gives separate speakers. In that case the channel number
        /// goes into the wire file name: "Wire C {0}.png" with centre on channel 1 loads "Wire C
        /// 1.png". The separate number layers are cleared by passing -1. A soundbar, or any key the
        /// view model does not know other than "sb25", gives the soundbar picture instead: the sb85
        /// wires and one centre speaker, the left and right speaker images cleared, and the numbers
        /// drawn on their own layers.
        /// </summary>
        private void ChangeLcrImages(string lcrModel)
        {
            Speaker speaker = viewModel.GetSpeakerModel(lcrModel);
            if (lcrModel == "sb25" || (speaker!= null  && !speaker.IsSoundBar))
            {
                // In this branch, the wire layers carry the channel number themselves. With
                // LeftChannelNumber 2, the LeftWire layer loads "Wire L 2.png"; a negative number
                // blanks that wire.
                SetLayerImage(@"Wire C {0}.png", this.viewModel.RallarexSystemChannelLayout.CenterChannelNumber, SystemChannelLayout.Layers.CenterWire);
                SetLayerImage(@"Wire L {0}.png", this.viewModel.RallarexSystemChannelLayout.LeftChannelNumber, SystemChannelLayout.Layers.LeftWire);
                SetLayerImage(@"Wire R {0}.png", this.viewModel.RallarexSystemChannelLayout.RightChannelNumber, SystemChannelLayout.Layers.RightWire);
                SetLayerImage(@"Wire C {0}.png", -1, SystemChannelLayout.Layers.CenterWireNumber);
                SetLayerImage(@"Wire L {0}.png", -1, SystemChannelLayout.Layers.LeftWireNumber);
                SetLayerImage(@"Wire R {0}.png", -1, SystemChannelLayout.Layers.RightWireNumber);
                // These file names have no {0}, so formatting leaves them unchanged. The channel
                // number only decides whether each speaker is shown; a negative number hides it.
                SetLayerImage(@"Speaker C sb25.png", this.viewModel.RallarexSystemChannelLayout.CenterChannelNumber, SystemChannelLayout.Layers.CenterSpeaker);
                SetLayerImage(@"Speaker L sb25.png", this.viewModel.RallarexSystemChannelLayout.LeftChannelNumber, SystemChannelLayout.Layers.LeftSpeaker);
                SetLayerImage(@"Speaker R sb25.png", this.viewModel.RallarexSystemChannelLayout.RightChannelNumber, SystemChannelLayout.Layers.RightSpeaker);
            }
            else
            {
                // The soundbar wires have no number in their file names. The numbered sb85
                // pictures go on the number layers below.
                SetLayerImage(@"Wire C sb85.png", SystemChannelLayout.Layers.CenterWire);
                SetLayerImage(@"Wire L sb85.png", SystemChannelLayout.Layers.LeftWire);
                SetLayerImage(@"Wire R sb85.png", SystemChannelLayout.Layers.RightWire);
                SetLayerImage(@"Speaker sb85.png", SystemChannelLayout.Layers.CenterSpeaker);
                // Passing -1 clears the separate left and right speakers, because the soundbar
                // picture stands in for them.
                SetLayerImage(@"Speaker L sb25.png", -1, SystemChannelLayout.Layers.LeftSpeaker);
                SetLayerImage(@"Speaker R sb25.png",-1, SystemChannelLayout.Layers.RightSpeaker);
                // With CenterChannelNumber 0, the centre number layer loads "Wire C sb85 0.png".
                SetLayerImage(@"Wire C sb85 {0}.png", this.viewModel.RallarexSystemChannelLayout.CenterChannelNumber, SystemChannelLayout.Layers.CenterWireNumber);
                SetLayerImage(@"Wire L sb85 {0}.png", this.viewModel.RallarexSystemChannelLayout.LeftChannelNumber, SystemChannelLayout.Layers.LeftWireNumber);
                SetLayerImage(@"Wire R sb85 {0}.png", this.viewModel.RallarexSystemChannelLayout.RightChannelNumber, SystemChannelLayout.Layers.RightWireNumber);
            }
        }
        /// <summary>
        /// A null selection, as after ClearForm, resets the side model to an empty key. An item
        /// with an empty tag changes no model but still signals a change. The rear, sub and top
        /// handlers below follow the same rule.
        /// </summary>
        private void SidesModelSelect_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The sender is cast to ComboBox and its item to ListBoxItem, so this combo must hold
            // the items built by the list loaders.
            ListBoxItem item = (ListBoxItem)((ComboBox)sender).SelectedItem;
            if (item == null)
            {
                this.viewModel.ChangeSideModelChange("");
            }
            else if (!string.IsNullOrEmpty(item.Tag.ToString()))
            {
                this.viewModel.ChangeSideModelChange(item.Tag.ToString());
            }
            // SignalChange runs in every case, including an empty tag that changes no model.
            this.viewModel.SignalChange();
        }
        /// <summary>
        /// Same steps as the side handler, applied to the rear model.
        /// </summary>
        private void RearsModelSelect_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBoxItem item = (ListBoxItem)((ComboBox)sender).SelectedItem;
            if (item == null)
            {
                this.viewModel.ChangeRearModelChange("");
            }
            else if (!string.IsNullOrEmpty(item.Tag.ToString()))
            {
                this.viewModel.ChangeRearModelChange(item.Tag.ToString());
            }
            this.viewModel.SignalChange();
        }

        /// <summary>
        /// Same steps as the side handler, applied to the first sub's model.
        /// </summary>
        private void Sub1ModelSelect_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBoxItem item = (ListBoxItem)((ComboBox)sender).SelectedItem;
            if (item == null)
            {
                this.viewModel.ChangeSub1ModelChange("");
            }
            else if (!string.IsNullOrEmpty(item.Tag.ToString()))
            {
                this.viewModel.ChangeSub1ModelChange(item.Tag.ToString());
            }
            this.viewModel.SignalChange();
        }

        /// <summary>
        /// Same steps as the side handler, applied to the second sub's model.
        /// </summary>
        private void Sub2ModelSelect_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBoxItem item = (ListBoxItem)((ComboBox)sender).SelectedItem;
            if (item == null)
            {
                this.viewModel.ChangeSub2ModelChange("");
            }
            else if (!string.IsNullOrEmpty(item.Tag.ToString()))
            {
                this.viewModel.ChangeSub2ModelChange(item.Tag.ToString());
            }
            this.viewModel.SignalChange();
        }
        /// <summary>
        /// Same steps as the side handler, applied to the top model.
        /// </summary>
        private void TopsModelSelect_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBoxItem item = (ListBoxItem)((ComboBox)sender).SelectedItem;
            if (item == null)
            {
                this.viewModel.ChangeTopModelChange("");
            }
            else if (!string.IsNullOrEmpty(item.Tag.ToString()))
            {
                this.viewModel.ChangeTopModelChange(item.Tag.ToString());
            }
            this.viewModel.SignalChange();
        }

        /// <summary>
        /// ActivateAmp returns false on failure. The reconnect message appears only when the
        /// amplifier is no longer connected; any other failure shows nothing here.
        /// </summary>
        private void RALLAREX_Activate_Checked(object sender, RoutedEventArgs e)
        {
            // ActivateAmp runs first; IsAmpConnected is read only after it has returned false.
            if (!viewModel.ActivateAmp())
            {
                if (!viewModel.IsAmpConnected)
                {
                    // ShowDialog blocks until the message is closed. This window is passed to the
                    // message window.
                    new ErrorMessageWindow("RALLAREX was disconnected while being updated.  Please reconnect RALLAREX", this).ShowDialog();    
                }
            }
        }

        private void RALLAREX_Activate_UnChecked(object sender, RoutedEventArgs e)
        {
             
        }
 

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// Brings back the open Sub Trim window if there is one. Otherwise it builds a new window
        /// over the sub gains.
        /// </summary>
        private void RALLAREX_SubTrim_Click(object sender, RoutedEventArgs e)
        {
            if (_GainInstance != null)
            {
                // The existing window comes back with the data context and gain objects it already
                // had.
                _GainInstance.Show();
            }
            else
            {
                // The gain objects are taken from the view model on the first open and then kept,
                // so every later trim window edits the same two objects.
                if (subGain1 == null)
                {
                    subGain1 = viewModel.SubGain1;
                }
                if(subGain2 == null)
                {
                    subGain2 = viewModel.SubGain2;
                }
                _GainInstance = null;
                _GainInstance = new RALLAREX.SoundTools.Features.GainStereo.View();
                // The view model keeps a reference to this same window.
                viewModel.GainInstance = _GainInstance;
                // Clearing the field when the window closes makes the next click build a fresh
                // window.
                _GainInstance.Closed += (c, d) =>
                {
                    this._GainInstance = null;
                };
                // The trim view model receives both sub gain objects, first sub then second.
                _GainInstance.DataContext = new RALLAREX.SoundTools.Features.GainStereo.ViewModel(subGain1, subGain2);
                _GainInstance.ShowInTaskbar = false;
                // Creating the trim window marks flash as needing a write, even if no gain is then
                // changed. Showing an existing window does not do this.
                viewModel.IsFlashDirty = true;
                // As its owner, this window keeps the trim window in front of it, and an owned
                // window is also closed when its owner closes.
                _GainInstance.Owner = this;
                _GainInstance.Show();
            }
        }


        /// <summary>
        /// When the view model reports unsaved changes, offers to write parameter RAM to flash
        /// before closing. The close itself is never cancelled here.
        /// </summary>
        private void OnWindow_Closing(object sender, CancelEventArgs e)
        {
            if (viewModel.ActivateFlashUpdateUpdateButton)
            {
                DataChangedView dataView = new DataChangedView();
                // ShowDialog blocks until the prompt closes and returns its DialogResult.
                bool? isWrite = dataView.ShowDialog();
                // Writes only on an explicit true result. False, or a null result from closing the
                // dialog, skips the write.
                if (isWrite.GetValueOrDefault() && isWrite.HasValue)
                {
                    viewModel.WriteParameterRamToFlash();
                }
            }
            // Closing the trim window raises its Closed handler, which clears _GainInstance.
            if (_GainInstance != null)
            {
                _GainInstance.Close();
            }

            // Removes the hook added in OnWindowLoaded. A new delegate still matches the one added
            // there, because delegates to the same method on the same instance compare equal. A
            // zero handle means the window never got one, so there is no hook to remove.
            IntPtr mainWindowHandle = new WindowInteropHelper(this).Handle;
            if (mainWindowHandle.ToInt32() > 0)
            {
                // FromHwnd returns the HwndSource that OnWindowLoaded added the hook to, so the
                // hook is removed from that same source.
                HwndSource hwndSource = HwndSource.FromHwnd(mainWindowHandle);
                hwndSource.RemoveHook(new HwndSourceHook(WndProc));
            }
        }

        private void MenuItem_Loaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Sets up USB device watching. It runs on Loaded because the window handle the hook and
        /// notification need exists by then; in the constructor it does not yet.
        /// </summary>
        private void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            // Model is the same object as viewModel unless DataContext has been replaced since the
            // constructor. The USB handlers below capture this local.
            ViewModel Model = (ViewModel)this.DataContext;      //get the data model

            // A new device object is created on each Loaded. The insert and remove handlers are
            // attached before any notification is registered.
            device = new UsbFtdiDevice();
            device.AfterUsbInserted += (s, usbe) =>
                {
                    // Insert events with the serial "0000" are ignored. Removal events are passed
                    // on whatever the serial is.
                    if (usbe.SerialNumber != "0000")
                    {
                        Model.UsbDeviceInserted(usbe.SerialNumber);
                    }
                };
            device.AfterUsbRemoved += (s, usbe) =>
                {
                    Model.UsbDeviceRemoved(usbe.SerialNumber);
                };


            // The hook routes this window's messages to the device, and RegisterDeviceNotification
            // asks the system to send device-change messages to this handle. The device field is
            // set before the hook is added, so WndProc always has a device to call.
            IntPtr mainWindowHwnd = new WindowInteropHelper(this).Handle;
            HwndSource source = HwndSource.FromHwnd(mainWindowHwnd);
            source.AddHook(new HwndSourceHook(WndProc));
            device.RegisterDeviceNotification(mainWindowHwnd);
        }

        /// <summary>
        /// Every message to this window passes through the device's handler. Through the handled
        /// flag, that handler decides whether WPF still processes the message.
        /// </summary>
        public IntPtr WndProc(System.IntPtr hWnd, int msg, System.IntPtr wParam,
                           System.IntPtr lParam, ref bool handled)
        {
            return device.HwndHandler(hWnd, msg, wParam, lParam, ref handled);
        }
        /// <summary>
        /// Writes parameter RAM to flash immediately, without the prompt shown on closing.
        /// </summary>
        private void UpdateFlash(object sender, RoutedEventArgs e)
        {
            viewModel.WriteParameterRamToFlash();
        }

        /// <summary>
        /// Soundbar models are listed first, then plain speakers. Each item's Tag holds the trimmed
        /// speaker key, which the selection handlers pass to the view model and to ChangeLcrImages.
        /// </summary>
        private void LoadCenterChannelList()
        {
            List<RALBEVAN.RENNEDOR.Library_Objects.LibraryEntriesRALLAREX.Speaker> speakerList = viewModel.GetCenterSoundbarSpeakerList();

            // Clearing first keeps a repeated call from doubling the list. If a centre model is
            // selected, clearing also raises CenterModelSelect_SelectionChanged with a null
            // selection, which resets the centre model to an empty key.
            CenterModelSelect.Items.Clear();
            foreach (RALBEVAN.RENNEDOR.Library_Objects.LibraryEntriesRALLAREX.Speaker speaker in speakerList)
            {
                // Keys are trimmed, so surrounding spaces in a library key never reach the view
                // model or the "sb25" test in ChangeLcrImages.
                CenterModelSelect.Items.Add(new ListBoxItem() { Content = speaker.DisplayName, Tag = speaker.Key.Trim() });
            }
            // Plain speakers are appended after the soundbars in the same combo.
            speakerList = viewModel.GetNonSubNonSoundbarSpeakerList();
            foreach (RALBEVAN.RENNEDOR.Library_Objects.LibraryEntriesRALLAREX.Speaker speaker in speakerList)
            {
                CenterModelSelect.Items.Add(new ListBoxItem() { Content = speaker.DisplayName, Tag = speaker.Key.Trim() });
            }
        }

        /// <summary>
        /// Fills left and right with soundbar models first, then plain speakers. The constructor's
        /// call always runs, because the flag starts false.
        /// </summary>
        public void LoadLeftandRightChannelList()
        {
            if (IsLeftRightSpeakerList)
            {
                return;
            }
            // Soundbar models come first, from the left/right soundbar list.
            List<RALBEVAN.RENNEDOR.Library_Objects.LibraryEntriesRALLAREX.Speaker> speakerList = viewModel.GetLeftRightSoundbarSpeakerList();

            // Clearing drops any current left or right selection. This raises the left and right
            // handlers with a null selection, which reset both models to an empty key unless
            // suspendSelects is set.
            LeftModelSelect.Items.Clear();
            RightModelSelect.Items.Clear();

            foreach (RALBEVAN.RENNEDOR.Library_Objects.LibraryEntriesRALLAREX.Speaker speaker in speakerList)
            {
                // Each combo gets its own ListBoxItem, because a WPF element can have only one
                // parent.
                LeftModelSelect.Items.Add(new ListBoxItem() { Content = speaker.DisplayName, Tag = speaker.Key.Trim() });
                RightModelSelect.Items.Add(new ListBoxItem() { Content = speaker.DisplayName, Tag = speaker.Key.Trim() });
            }
            // Plain speakers follow. This is the same list the centre, top, side and rear combos
            // get.
            speakerList = viewModel.GetNonSubNonSoundbarSpeakerList();
            foreach (RALBEVAN.RENNEDOR.Library_Objects.LibraryEntriesRALLAREX.Speaker speaker in speakerList)
            {
                LeftModelSelect.Items.Add(new ListBoxItem() { Content = speaker.DisplayName, Tag = speaker.Key.Trim() });
                RightModelSelect.Items.Add(new ListBoxItem() { Content = speaker.DisplayName, Tag = speaker.Key.Trim() });
            }
            // The flag is set last, so if anything above throws, it stays false and the next call
            // rebuilds the list.
            IsLeftRightSpeakerList = true;
        }


        /// <summary>
        /// Swaps the left and right combos to the music speaker list. It only runs while the full
        /// list is loaded, so a second call leaves the music list as it is.
        /// </summary>
        public void LoadMusicChannelList()
        {
            if (!IsLeftRightSpeakerList)
            {
                return;
            }
            // GetMusicSpeakerList supplies every item here; no soundbar or plain-speaker list is
            // added.
            List<RALBEVAN.RENNEDOR.Library_Objects.LibraryEntriesRALLAREX.Speaker> speakerList = viewModel.GetMusicSpeakerList();
            

            // As in the full-list loader, clearing resets both front models through their handlers
            // unless suspendSelects is set.
            LeftModelSelect.Items.Clear();
            RightModelSelect.Items.Clear();

            foreach (RALBEVAN.RENNEDOR.Library_Objects.LibraryEntriesRALLAREX.Speaker speaker in speakerList)
            {
                LeftModelSelect.Items.Add(new ListBoxItem() { Content = speaker.DisplayName, Tag = speaker.Key.Trim() });
                RightModelSelect.Items.Add(new ListBoxItem() { Content = speaker.DisplayName, Tag = speaker.Key.Trim() });
            }

            // Marks the music list as loaded, so the next LoadLeftandRightChannelList call
            // rebuilds the full list.
            IsLeftRightSpeakerList = false;
        }

        /// <summary>
        /// Tops, sides and rears offer the same plain-speaker list, with separate items for each
        /// combo.
        /// </summary>
        private void LoadTopRearAndSideChannelList()
        {

            List<RALBEVAN.RENNEDOR.Library_Objects.LibraryEntriesRALLAREX.Speaker> speakerList = viewModel.GetNonSubNonSoundbarSpeakerList();
            // All three combos are cleared first, so a repeated call does not add duplicates.
            comboModelAtmos.Items.Clear();
            comboModelSides.Items.Clear();
            comboModelRears.Items.Clear();
            foreach (RALBEVAN.RENNEDOR.Library_Objects.LibraryEntriesRALLAREX.Speaker speaker in speakerList)
            {
                comboModelAtmos.Items.Add(new ListBoxItem() { Content = speaker.DisplayName, Tag = speaker.Key.Trim() });
                comboModelSides.Items.Add(new ListBoxItem() { Content = speaker.DisplayName, Tag = speaker.Key.Trim() });
                comboModelRears.Items.Add(new ListBoxItem() { Content = speaker.DisplayName, Tag = speaker.Key.Trim() });
            }

        }
        /// <summary>
        /// Both sub combos offer the same sub models.
        /// </summary>
        private void LoadSubChannelList()
        {

            // Both sub combos list the sub models in the same order, each with its own items.
            List<RALBEVAN.RENNEDOR.Library_Objects.LibraryEntriesRALLAREX.Speaker> speakerList = viewModel.GetSubSpeakerList();
            comboModelSub1.Items.Clear();
            comboModelSub2.Items.Clear();
            foreach (RALBEVAN.RENNEDOR.Library_Objects.LibraryEntriesRALLAREX.Speaker speaker in speakerList)
            {
                comboModelSub1.Items.Add(new ListBoxItem() { Content = speaker.DisplayName, Tag = speaker.Key.Trim() });
                comboModelSub2.Items.Add(new ListBoxItem() { Content = speaker.DisplayName, Tag = speaker.Key.Trim() });
            }

        }

        /// <summary>
        /// Side distances are entered once and applied to both side speakers; the rear and top
        /// handlers do the same for their pairs. Each distance Tag is parsed with Double.Parse
        /// under the current culture, so tags must be numbers written in that culture. For example,
        /// "2.5" gives 2.5 where the decimal separator is a dot, and a non-numeric tag throws
        /// FormatException. A null selection, as after ClearForm, leaves the stored distance
        /// unchanged.
        /// </summary>
        private void comboToChairSides_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Without this check, the Tag read below would throw on a null item.
            if (((ComboBox)sender).SelectedItem == null)
            {
                return;
            }
            // Reads comboToChairSides directly rather than through sender.
            string distance = ((ListBoxItem)comboToChairSides.SelectedItem).Tag.ToString();
            // Under a culture whose decimal separator is a comma, a tag of "1.5" is read with the
            // dot as a group separator and gives 15.
            double distanceDouble = Double.Parse(distance);
            viewModel.RallarexSystemChannelLayout.DistanceToLeftSideSpeaker.DistanceToChair = distanceDouble;
            viewModel.RallarexSystemChannelLayout.DistanceToRightSideSpeaker.DistanceToChair= distanceDouble;
            // One change signal follows after both side speakers are set.
            viewModel.SignalChange();
        }

        private void comboToWallSides_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (((ComboBox)sender).SelectedItem == null)
            {
                return;
            }
            // The wall distance goes to both side speakers.
            string distance = ((ListBoxItem)comboToWallSides.SelectedItem).Tag.ToString();
            double distanceDouble = Double.Parse(distance);
            viewModel.RallarexSystemChannelLayout.DistanceToLeftSideSpeaker.DistanceToWall = distanceDouble;
            viewModel.RallarexSystemChannelLayout.DistanceToRightSideSpeaker.DistanceToWall = distanceDouble;
            viewModel.SignalChange();
        }

        private void comboToCornerSides_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (((ComboBox)sender).SelectedItem == null)
            {
                return;
            }
            // The corner distance goes to both side speakers.
            string distance = ((ListBoxItem)comboToCornerSides.SelectedItem).Tag.ToString();
            double distanceDouble = Double.Parse(distance);
            viewModel.RallarexSystemChannelLayout.DistanceToLeftSideSpeaker.DistanceToCorner = distanceDouble;
            viewModel.RallarexSystemChannelLayout.DistanceToRightSideSpeaker.DistanceToCorner = distanceDouble;
            viewModel.SignalChange();
        }

        /// <summary>
        /// The rear chair distance goes to both rear speakers, in the same way the side handlers
        /// fill both sides.
        /// </summary>
        private void comboToChairRears_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (((ComboBox)sender).SelectedItem == null)
            {
                return;
            }
            string distance = ((ListBoxItem)comboToChairRears.SelectedItem).Tag.ToString();
            double distanceDouble = Double.Parse(distance);
            viewModel.RallarexSystemChannelLayout.DistanceToLeftRearSpeaker.DistanceToChair = distanceDouble;
            viewModel.RallarexSystemChannelLayout.DistanceToRightRearSpeaker.DistanceToChair = distanceDouble;
            viewModel.SignalChange();
        }

        private void comboToWallRears_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (((ComboBox)sender).SelectedItem == null)
            {
                return;
            }
            // The rear wall distance goes to both rear speakers.
            string distance = ((ListBoxItem)comboToWallRears.SelectedItem).Tag.ToString();
            double distanceDouble = Double.Parse(distance);
            viewModel.RallarexSystemChannelLayout.DistanceToLeftRearSpeaker.DistanceToWall = distanceDouble;
            viewModel.RallarexSystemChannelLayout.DistanceToRightRearSpeaker.DistanceToWall = distanceDouble;
            viewModel.SignalChange();
        }

        private void comboToCornerRears_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (((ComboBox)sender).SelectedItem == null)
            {
                return;
            }
            // The rear corner distance goes to both rear speakers.
            string distance = ((ListBoxItem)comboToCornerRears.SelectedItem).Tag.ToString();
            double distanceDouble = Double.Parse(distance);
            viewModel.RallarexSystemChannelLayout.DistanceToLeftRearSpeaker.DistanceToCorner = distanceDouble;
            viewModel.RallarexSystemChannelLayout.DistanceToRightRearSpeaker.DistanceToCorner = distanceDouble;
            viewModel.SignalChange();
            
        }

        /// <summary>
        /// Applies to every sub assigned channel 2, so two subs sharing that number both receive
        /// the value.
        /// </summary>
        private void comboToChairSub2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (((ComboBox)sender).SelectedItem == null)
            {
                return;
            }
            string distance = ((ListBoxItem)comboToChairSub2.SelectedItem).Tag.ToString();
            double distanceDouble = Double.Parse(distance);
            // Each sub is tested separately. A sub on channel 0 is not matched here, unlike in the
            // first-sub chair handler.
            if (viewModel.RallarexSystemChannelLayout.CenterSubChannelNumber == 2)
            {
                viewModel.RallarexSystemChannelLayout.DistanceToCenterSubSpeaker.DistanceToChair = distanceDouble;    
            }
            if (viewModel.RallarexSystemChannelLayout.RightSubChannelNumber == 2)
            {
                viewModel.RallarexSystemChannelLayout.DistanceToRightSubSpeaker.DistanceToChair = distanceDouble;    
            }
            if (viewModel.RallarexSystemChannelLayout.LeftSubChannelNumber == 2)
            {
                viewModel.RallarexSystemChannelLayout.DistanceToLeftSubSpeaker.DistanceToChair = distanceDouble;    
            }
            if (viewModel.RallarexSystemChannelLayout.RearSubChannelNumber == 2)
            {
                viewModel.RallarexSystemChannelLayout.DistanceToRearSubSpeaker.DistanceToChair = distanceDouble;    
            }
            viewModel.SignalChange();
        }

        /// <summary>
        /// The first-sub chair distance goes to every sub on channel 1, and also to any sub on
        /// channel 0. The first-sub wall and corner handlers match channel 1 only.
        /// </summary>
        private void comboToChairSub1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (((ComboBox)sender).SelectedItem == null)
            {
                return;
            }
            string distance = ((ListBoxItem)comboToChairSub1.SelectedItem).Tag.ToString();
            double distanceDouble = Double.Parse(distance);
            // With LeftSubChannelNumber 0 and RearSubChannelNumber 1, both the left and the rear
            // sub receive this chair distance.
            if (viewModel.RallarexSystemChannelLayout.CenterSubChannelNumber == 1 || viewModel.RallarexSystemChannelLayout.CenterSubChannelNumber == 0)
            {
                viewModel.RallarexSystemChannelLayout.DistanceToCenterSubSpeaker.DistanceToChair = distanceDouble;
            }
            if (viewModel.RallarexSystemChannelLayout.RightSubChannelNumber == 1 || viewModel.RallarexSystemChannelLayout.RightSubChannelNumber == 0)
            {
                viewModel.RallarexSystemChannelLayout.DistanceToRightSubSpeaker.DistanceToChair = distanceDouble;    
            }
            if (viewModel.RallarexSystemChannelLayout.LeftSubChannelNumber == 1 || viewModel.RallarexSystemChannelLayout.LeftSubChannelNumber == 0)
            {
                viewModel.RallarexSystemChannelLayout.DistanceToLeftSubSpeaker.DistanceToChair = distanceDouble;    
            }
            if (viewModel.RallarexSystemChannelLayout.RearSubChannelNumber == 1 || viewModel.RallarexSystemChannelLayout.RearSubChannelNumber == 0)
            {
                viewModel.RallarexSystemChannelLayout.DistanceToRearSubSpeaker.DistanceToChair = distanceDouble;    
            }
            viewModel.SignalChange();
        }

        /// <summary>
        /// Applies to every sub on channel 1, so several subs sharing that number receive the same
        /// wall distance.
        /// </summary>
        private void comboToWallSub1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (((ComboBox)sender).SelectedItem == null)
            {
                return;
            }
            string distance = ((ListBoxItem)comboToWallSub1.SelectedItem).Tag.ToString();
            double distanceDouble = Double.Parse(distance);
            // A sub on channel 0 gets no wall distance here, even though the first-sub chair
            // handler gives it a chair distance.
            if (viewModel.RallarexSystemChannelLayout.CenterSubChannelNumber == 1)
            {
                viewModel.RallarexSystemChannelLayout.DistanceToCenterSubSpeaker.DistanceToWall = distanceDouble;
            }
            if (viewModel.RallarexSystemChannelLayout.RightSubChannelNumber == 1)
            {
                viewModel.RallarexSystemChannelLayout.DistanceToRightSubSpeaker.DistanceToWall = distanceDouble;    
            }
            if (viewModel.RallarexSystemChannelLayout.LeftSubChannelNumber == 1 )
            {
                viewModel.RallarexSystemChannelLayout.DistanceToLeftSubSpeaker.DistanceToWall = distanceDouble;    
            }
            if (viewModel.RallarexSystemChannelLayout.RearSubChannelNumber == 1)
            {
                viewModel.RallarexSystemChannelLayout.DistanceToRearSubSpeaker.DistanceToWall = distanceDouble;    
            }
            viewModel.SignalChange();
        }

        /// <summary>
        /// Matches channel 2 only, like the second-sub chair handler.
        /// </summary>
        private void comboToWallSub2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (((ComboBox)sender).SelectedItem == null)
            {
                return;
            }
            string distance = ((ListBoxItem)comboToWallSub2.SelectedItem).Tag.ToString();
            double distanceDouble = Double.Parse(distance);
            if (viewModel.RallarexSystemChannelLayout.CenterSubChannelNumber == 2)
            {
                viewModel.RallarexSystemChannelLayout.DistanceToCenterSubSpeaker.DistanceToWall = distanceDouble;
            }
            if (viewModel.RallarexSystemChannelLayout.RightSubChannelNumber == 2)
            {
                viewModel.RallarexSystemChannelLayout.DistanceToRightSubSpeaker.DistanceToWall = distanceDouble;    
            }
            if (viewModel.RallarexSystemChannelLayout.LeftSubChannelNumber == 2)
            {
                viewModel.RallarexSystemChannelLayout.DistanceToLeftSubSpeaker.DistanceToWall = distanceDouble;    
            }
            if (viewModel.RallarexSystemChannelLayout.RearSubChannelNumber == 2)
            {
                viewModel.RallarexSystemChannelLayout.DistanceToRearSubSpeaker.DistanceToWall = distanceDouble;    
            }
            viewModel.SignalChange();
        }

        /// <summary>
        /// Channel 1 only. A sub on channel 0 gets no corner distance from this handler.
        /// </summary>
        private void comboToCornerSub1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (((ComboBox)sender).SelectedItem == null)
            {
                return;
            }
            string distance = ((ListBoxItem)comboToCornerSub1.SelectedItem).Tag.ToString();
            double distanceDouble = Double.Parse(distance);
            if (viewModel.RallarexSystemChannelLayout.CenterSubChannelNumber == 1)
            {
                viewModel.RallarexSystemChannelLayout.DistanceToCenterSubSpeaker.DistanceToCorner = distanceDouble;
            }
            if (viewModel.RallarexSystemChannelLayout.RightSubChannelNumber == 1)
            {
                viewModel.RallarexSystemChannelLayout.DistanceToRightSubSpeaker.DistanceToCorner = distanceDouble;    
            }
            if (viewModel.RallarexSystemChannelLayout.LeftSubChannelNumber == 1 )
            {
                viewModel.RallarexSystemChannelLayout.DistanceToLeftSubSpeaker.DistanceToCorner = distanceDouble;    
            }
            if (viewModel.RallarexSystemChannelLayout.RearSubChannelNumber == 1)
            {
                viewModel.RallarexSystemChannelLayout.DistanceToRearSubSpeaker.DistanceToCorner = distanceDouble;    
            }
            viewModel.SignalChange();
        }

        /// <summary>
        /// Channel 2 only, like the other second-sub handlers.
        /// </summary>
        private void comboToCornerSub2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (((ComboBox)sender).SelectedItem == null)
            {
                return;
            }
            string distance = ((ListBoxItem)comboToCornerSub2.SelectedItem).Tag.ToString();
            double distanceDouble = Double.Parse(distance);
            if (viewModel.RallarexSystemChannelLayout.CenterSubChannelNumber == 2)
            {
                viewModel.RallarexSystemChannelLayout.DistanceToCenterSubSpeaker.DistanceToCorner = distanceDouble;
            }
            if (viewModel.RallarexSystemChannelLayout.RightSubChannelNumber == 2)
            {
                viewModel.RallarexSystemChannelLayout.DistanceToRightSubSpeaker.DistanceToCorner = distanceDouble;    
            }
            if (viewModel.RallarexSystemChannelLayout.LeftSubChannelNumber == 2)
            {
                viewModel.RallarexSystemChannelLayout.DistanceToLeftSubSpeaker.DistanceToCorner = distanceDouble;    
            }
            if (viewModel.RallarexSystemChannelLayout.RearSubChannelNumber == 2)
            {
                viewModel.RallarexSystemChannelLayout.DistanceToRearSubSpeaker.DistanceToCorner = distanceDouble;    
            }
            viewModel.SignalChange();
        }

        /// <summary>
        /// Both top speakers receive the same chair distance.
        /// </summary>
        private void comboToChairAtmos_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (((ComboBox)sender).SelectedItem == null)
            {
                return;
            }
            // Reads comboToChairAtmos directly rather than through sender.
            string distance = ((ListBoxItem)comboToChairAtmos.SelectedItem).Tag.ToString();
            double distanceDouble = Double.Parse(distance);
            viewModel.RallarexSystemChannelLayout.DistanceToLeftTopSpeaker.DistanceToChair = distanceDouble;
            viewModel.RallarexSystemChannelLayout.DistanceToLeftTopSpeaker.DistanceToChair = distanceDouble;
            viewModel.RallarexSystemChannelLayout.DistanceToRightTopSpeaker.DistanceToChair = distanceDouble;
            viewModel.RallarexSystemChannelLayout.DistanceToRightTopSpeaker.DistanceToChair = distanceDouble;
            viewModel.SignalChange();
        }

        /// <summary>
        /// Both top speakers receive the same wall distance.
        /// </summary>
        private void comboToWallAtmos_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (((ComboBox)sender).SelectedItem == null)
            {
                return;
            }
            string distance = ((ListBoxItem)comboToWallAtmos.SelectedItem).Tag.ToString();
            double distanceDouble = Double.Parse(distance);
            viewModel.RallarexSystemChannelLayout.DistanceToLeftTopSpeaker.DistanceToWall = distanceDouble;
            viewModel.RallarexSystemChannelLayout.DistanceToLeftTopSpeaker.DistanceToWall = distanceDouble;
            viewModel.RallarexSystemChannelLayout.DistanceToRightTopSpeaker.DistanceToWall = distanceDouble;
            viewModel.RallarexSystemChannelLayout.DistanceToRightTopSpeaker.DistanceToWall = distanceDouble;
            viewModel.SignalChange();
        }

        /// <summary>
        /// Both top speakers receive the same corner distance.
        /// </summary>
        private void comboToCornerAtmos_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (((ComboBox)sender).SelectedItem == null)
            {
                return;
            }
            string distance = ((ListBoxItem)comboToCornerAtmos.SelectedItem).Tag.ToString();
            double distanceDouble = Double.Parse(distance);
            viewModel.RallarexSystemChannelLayout.DistanceToLeftTopSpeaker.DistanceToCorner = distanceDouble;
            viewModel.RallarexSystemChannelLayout.DistanceToLeftTopSpeaker.DistanceToCorner = distanceDouble;
            viewModel.RallarexSystemChannelLayout.DistanceToRightTopSpeaker.DistanceToCorner = distanceDouble;
            viewModel.RallarexSystemChannelLayout.DistanceToRightTopSpeaker.DistanceToCorner = distanceDouble;
            viewModel.SignalChange();
        }

        /// <summary>
        /// The right, left and centre handlers reset their model to an empty key when the selection
        /// is cleared. A real model redraws the front pictures through ChangeLcrImages before the
        /// view model is told of the change.
        /// </summary>
        private void RightModelSelect_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // While suspendSelects is set, the change is ignored entirely, including SignalChange.
            if (suspendSelects)
                return;
            // A cleared selection resets the right model and signals the change, without redrawing
            // the front pictures.
            if(((ComboBox)sender).SelectedItem == null)
            {
                viewModel.ChangeRightModelChange("");    
                viewModel.SignalChange();
                return;
            }

            ListBoxItem item = (ListBoxItem)((ComboBox)sender).SelectedItem;
            string itemName = item.Tag.ToString();
            // An item with an empty tag redraws nothing and changes no model, but SignalChange
            // still runs below.
            if (!string.IsNullOrEmpty(item.Tag.ToString()))
            {
                this.ChangeLcrImages(itemName);
                this.viewModel.ChangeRightModelChange(itemName);
            }
            this.viewModel.SignalChange();
        }

        /// <summary>
        /// Same steps as the right handler, applied to the left model.
        /// </summary>
        private void LeftModelSelect_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (suspendSelects)
                return;

            if (((ComboBox)sender).SelectedItem == null)
            {
                viewModel.ChangeLeftModelChange("");
                viewModel.SignalChange();
                return;
            }

            ListBoxItem item = (ListBoxItem)((ComboBox)sender).SelectedItem;
            string itemName = item.Tag.ToString();
            if (!string.IsNullOrEmpty(itemName))
            {
                // ChangeLcrImages redraws centre, left and right together, so choosing a left
                // model also changes the centre and right pictures.
                this.ChangeLcrImages(itemName);
                this.viewModel.ChangeLeftModelChange(itemName);
            }
            this.viewModel.SignalChange();
        }

        /// <summary>
        /// Each front distance handler reads its own combo by name rather than through sender; the
        /// XAML wires each handler to that one combo.
        /// </summary>
        private void comboToChairLeft_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (((ComboBox)sender).SelectedItem == null)
            {
                return;
            }
            string distance = ((ListBoxItem)comboToChairLeft.SelectedItem).Tag.ToString();
            double distanceDouble = Double.Parse(distance);
            // Only the left speaker is set; front chair distances are not shared between left and
            // right.
            viewModel.RallarexSystemChannelLayout.DistanceToLeftSpeaker.DistanceToChair = distanceDouble;
            viewModel.SignalChange();   
        }

        private void comboToWallLeft_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (((ComboBox)sender).SelectedItem == null)
            {
                return;
            }
            // Reads comboToWallLeftr, whose name differs from this handler's.
            string distance = ((ListBoxItem)comboToWallLeftr.SelectedItem).Tag.ToString();
            double distanceDouble = Double.Parse(distance);
            viewModel.RallarexSystemChannelLayout.DistanceToLeftSpeaker.DistanceToWall = distanceDouble;
            viewModel.SignalChange();    
        }

        private void comboToCornerLeft_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (((ComboBox)sender).SelectedItem == null)
            {
                return;
            }
            string distance = ((ListBoxItem)comboToCornerLeft.SelectedItem).Tag.ToString();
            double distanceDouble = Double.Parse(distance);
            // Only the left speaker's corner distance changes.
            viewModel.RallarexSystemChannelLayout.DistanceToLeftSpeaker.DistanceToCorner = distanceDouble;
            
            viewModel.SignalChange();
        }

        /// <summary>
        /// Unlike the left and right handlers, this one does not check suspendSelects. Clearing the
        /// centre combo therefore always resets the centre model and signals.
        /// </summary>
        private void CenterModelSelect_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (((ComboBox)sender).SelectedItem == null)
            {
                viewModel.ChangeCenterModelChange("");   
                viewModel.SignalChange();
                return;
            }
            ListBoxItem item = (ListBoxItem)((ComboBox)sender).SelectedItem;
            string itemName = item.Tag.ToString();
            if (!string.IsNullOrEmpty(itemName))
            {
                this.ChangeLcrImages(itemName);
                this.viewModel.ChangeCenterModelChange(itemName);
            }
            this.viewModel.SignalChange();
        }

        private void comboToChairCenter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (((ComboBox)sender).SelectedItem == null)
            {
                return;
            }
            string distance = ((ListBoxItem)comboToChairCenter.SelectedItem).Tag.ToString();
            double distanceDouble = Double.Parse(distance);
            // Sets the centre speaker's chair distance only.
            viewModel.RallarexSystemChannelLayout.DistanceToCenterSpeaker.DistanceToChair = distanceDouble;
            viewModel.SignalChange();
        }

        private void comboToWallCenter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (((ComboBox)sender).SelectedItem == null)
            {
                return;
            }
            string distance = ((ListBoxItem)comboToWallCenter.SelectedItem).Tag.ToString();
            double distanceDouble = Double.Parse(distance);
            // Sets the centre speaker's wall distance only.
            viewModel.RallarexSystemChannelLayout.DistanceToCenterSpeaker.DistanceToWall = distanceDouble;
            viewModel.SignalChange();
        }

        private void comboToCornerCenter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (((ComboBox)sender).SelectedItem == null)
            {
                return;
            }
            string distance = ((ListBoxItem)comboToCornerCenter.SelectedItem).Tag.ToString();
            double distanceDouble = Double.Parse(distance);
            // Sets the centre speaker's corner distance only.
            viewModel.RallarexSystemChannelLayout.DistanceToCenterSpeaker.DistanceToCorner = distanceDouble;
            viewModel.SignalChange();
        }


        /// <summary>
        /// Turning music on swaps the left and right lists to music speakers. Turning it off
        /// restores the full list.
        /// </summary>
        private void SetMusicMode_Checked(object sender, RoutedEventArgs e)
        {
            MusicMode_Image.Source = new BitmapImage(new Uri(@"pack://application:,,,/PRO.SoundTools;component/Resources/ButtonLedOn.PNG"));
            // IsMusic is set before the lists swap. SystemTypeActivate reads it later to choose
            // which left and right list to load.
            viewModel.IsMusic = true;
            // LoadMusicChannelList clears the left and right combos, which resets both front
            // models unless suspendSelects is set.
            LoadMusicChannelList();
        }

        private void SetMusicMode_UnChecked(object sender, RoutedEventArgs e)
        {
            MusicMode_Image.Source = new BitmapImage(new Uri(@"pack://application:,,,/PRO.SoundTools;component/Resources/ButtonLedOff.PNG"));
            viewModel.IsMusic = false;
            // Reloads the full list only if the music list is in place; otherwise the call returns
            // at once.
            LoadLeftandRightChannelList();
        }

        /// <summary>
        /// If music mode was on, setting IsChecked to false raises SetMusicMode_UnChecked, which
        /// restores the full left/right list. If it was already off, no event fires and only
        /// IsMusic is set.
        /// </summary>
        private void UnselectMusic()
        {
            MusicMode.IsChecked = false;
            viewModel.IsMusic = false;
        }

        private void comboToChairRight_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (((ComboBox)sender).SelectedItem == null)
            {
                return;
            }
            string distance = ((ListBoxItem)comboToChairRight.SelectedItem).Tag.ToString();
            double distanceDouble = Double.Parse(distance);
            // Only the right speaker's chair distance changes.
            viewModel.RallarexSystemChannelLayout.DistanceToRightSpeaker.DistanceToChair = distanceDouble;
            viewModel.SignalChange();

        }

        private void comboToWallRightr_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (((ComboBox)sender).SelectedItem == null)
            {
                return;
            }
            // Reads comboToWallRight, whose name differs from this handler's.
            string distance = ((ListBoxItem)comboToWallRight.SelectedItem).Tag.ToString();
            double distanceDouble = Double.Parse(distance);
            viewModel.RallarexSystemChannelLayout.DistanceToRightSpeaker.DistanceToWall = distanceDouble;
            viewModel.SignalChange();
        }

        private void comboToCornerRight_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (((ComboBox)sender).SelectedItem == null)
            {
                return;
            }
            string distance = ((ListBoxItem)comboToCornerRight.SelectedItem).Tag.ToString();
            double distanceDouble = Double.Parse(distance);
            // Only the right speaker's corner distance changes.
            viewModel.RallarexSystemChannelLayout.DistanceToRightSpeaker.DistanceToCorner = distanceDouble;
            viewModel.SignalChange();
        }

        /// <summary>
        /// A null IsChecked counts as off, so a key press from that state turns music on.
        /// </summary>
        private void LabelMusic_KeyDown(object sender, KeyEventArgs e)
        {
            // Unlike the mouse handler below, this one does not check CanBeMusic.
            if (MusicMode.IsChecked.GetValueOrDefault() && MusicMode.IsChecked.HasValue)
            {
                // Changing IsChecked raises SetMusicMode_Checked or SetMusicMode_UnChecked, which
                // swap the left and right lists.
                MusicMode.IsChecked = false;
            }
            else
            {
                MusicMode.IsChecked = true;   
            }
        }

        /// <summary>
        /// Clicks are ignored while the view model reports that the current layout can't be music.
        /// </summary>
        private void LabelMusic_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!viewModel.CanBeMusic)
            {
                return;
            }
            // With CanBeMusic true, each click flips the mode, and the Checked or Unchecked
            // handler swaps the lists.
            if (MusicMode.IsChecked.GetValueOrDefault() && MusicMode.IsChecked.HasValue)
            {
                MusicMode.IsChecked = false;
            }
            else
            {
                MusicMode.IsChecked = true;   
            }
        }
        private void RALLAREX_SubTrim_Unloaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// The amplifier check starts when this combo has loaded. Loaded can fire again if the
        /// element is reloaded, so CheckForAmp can run more than once.
        /// </summary>
        private void comboToCornerLeft_Loaded(object sender, RoutedEventArgs e)
        {
            viewModel.CheckForAmp();
        }

        private void OnWindow_Unloaded(object sender, RoutedEventArgs e)
        {

        }

        private void On(object sender, System.ComponentModel.CancelEventArgs e)
        {

        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {

        }

        private void RoomCanvas_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {

        }


    }
}
