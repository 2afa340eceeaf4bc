/*
 * Models a speaker system described by a layout string such as "5.1" or "5.1.2". It maps each
 * speaker position to a channel number and tracks bridged channel pairs, per-speaker distances,
 * model names, subwoofer trims, and display flags and brushes for WPF binding. Each layout change,
 * through a constructor or SetChannelLayout, runs ResetChanelLayout (clear the channels, apply the
 * matching switch case, then SetSurfaces) and then ResetDistances, which reads the new channel
 * numbers. Distances and models round-trip through comma-separated strings whose token positions
 * are fixed. Within this class PropertyChanged is raised only from SignalAll, for the Has flags
 * and foreground brushes.
 */
using RALLAREX.SoundTools.Features.SystemSetup;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Media;

namespace RALLAREX.SoundTools.Model
{
    /// <summary>
    /// Channel number fields hold -1 for a speaker absent from the layout. A few layouts put an
    /// extra subwoofer on 0. ResetDistances keeps the distance object for a 0 channel as it does
    /// for an assigned one, but AddDistanceString and SubChanCount treat 0 like an absent speaker.
    /// </summary>
    public class SystemChannelLayout : INotifyPropertyChanged
    {
        /// <summary>
        /// These are public fields, not properties, so WPF bindings can't target them and setting
        /// them raises no PropertyChanged.
        /// </summary>
        public Version ConfigXmlVersion;
        public Boolean HasProConfig;

        /// <summary>
        /// Determines the number of layers of bitmaps to display
        /// </summary>
        public enum Layers
        {
            /// <summary>
            /// Enum values are implicit and count up from Background = 0 in declaration order, so
            /// inserting or reordering a member shifts the numeric value of every later member.
            /// </summary>
            Background,

            Listener,
            TV,
            Table,

            LeftSpeaker,
            RightSpeaker,
            CenterSpeaker,

            LeftSub,
            RightSub,

            CenterSub,
            RearSub,

            LeftSideSpeaker,
            RightSideSpeaker,

            LeftTopSpeaker,
            RightTopSpeaker,

            LeftRearSpeaker,
            RightRearSpeaker,

            LeftWire,
            LeftWireNumber,
            RightWire,
            RightWireNumber,
            CenterWire,
            CenterWireNumber,

            LeftSubWire,
            LeftSubWireNumber,
            RightSubWire,
            RightSubWireNumber,

            CenterSubWire,
            CenterSubWireNumber,
            RearSubWire,
            RearSubWireNumber,

            LeftSideWire,
            LeftSideWireNumber,
            RightSideWire,
            RightSideWireNumber,

            LeftTopWire,
            LeftTopWireNumber,
            RightTopWire,
            RightTopWireNumber,

            LeftRearWire,
            LeftRearWireNumber,
            RightRearWire,
            RightRearWireNumber,

            AmpLedPower,
            AmpLedStandby,
            AmpLedDsp,
            AmpLedBridged34,
            AmpLedBridged56,
            AmpLedBridged78,

            /// <summary>
            /// The AmpIn members run from 1 to 8, while the AmpOut members start at AmpOut0 and run
            /// to AmpOut8, nine values in all.
            /// </summary>
            AmpIn1,
            AmpIn2,
            AmpIn3,
            AmpIn4,
            AmpIn5,
            AmpIn6,
            AmpIn7,
            AmpIn8,

            AmpOut0,
            AmpOut1,
            AmpOut2,
            AmpOut3,
            AmpOut4,
            AmpOut5,
            AmpOut6,
            AmpOut7,
            AmpOut8,
        }


        /// <summary>
        /// Runs the same steps as SetChannelLayout. On a new instance every distance field is null,
        /// so ResetDistances gives each speaker a fresh object. A non-empty layout with no '.' or
        /// with a non-numeric part makes SetSurfaces throw, and construction fails.
        /// </summary>
        public SystemChannelLayout(string newLayout)
        {
            channelLayout = newLayout;

            // ResetChanelLayout must run first, because ResetDistances decides which distance
            // objects to replace from the channel numbers it has just set.
            ResetChanelLayout();
            ResetDistances();
        }
        /// <summary>
        /// Reapplies a layout on a live instance. Channel numbers and bridge flags are rebuilt from
        /// scratch, and the Has flags and brushes are recomputed and signaled. Distance objects
        /// survive only for speakers whose new channel is not -1. Model strings, trims and IsMusic
        /// are left untouched.
        /// </summary>
        public void SetChannelLayout(string newLayout)
        {
            channelLayout = newLayout;

            ResetChanelLayout();
            ResetDistances();
        }

        /// <summary>
        /// An empty layout matches no switch case, so every channel stays -1. SetSurfaces then
        /// takes its empty branch, which clears all Has flags and uses the #FF444444 brush
        /// everywhere.
        /// </summary>
        public SystemChannelLayout()
        {
            channelLayout = "";

            ResetChanelLayout();
            ResetDistances();
        }

        /// <summary>
        /// Returns the string that was passed in. It can be null when null reaches the string
        /// constructor or SetChannelLayout, and null then behaves like the empty layout in both the
        /// switch and SetSurfaces.
        /// </summary>
        public string ChannelLayout { get { return channelLayout; } }
        /// <summary>
        /// Each channel number reads -1 when the current layout has no such speaker. Otherwise it
        /// reads 0 or a positive channel, and only positive channels get real values in
        /// GetDistanceString.
        /// </summary>
        public int LeftChannelNumber { get { return leftChannelNumber; } }
        public int CenterChannelNumber { get { return centerChannelNumber; } }
        public int RightChannelNumber { get { return rightChannelNumber; } }

        public int LeftSubChannelNumber { get { return leftSubChannelNumber; } }
        public int RightSubChannelNumber { get { return rightSubChannelNumber; } }
        /// <summary>
        /// Backed by centerFrontSubChannelNumber, which no layout case assigns, so this reads -1
        /// after every layout change.
        /// </summary>
        public int CenterSubChannelNumber { get { return centerFrontSubChannelNumber; } }
        /// <summary>
        /// Set to 0 by the "3.3", "4.3", "4.3.2" and "5.3" layouts, and -1 for every other layout.
        /// </summary>
        public int RearSubChannelNumber { get { return rearSubChannelNumber; } }

        public int LeftSideChannelNumber { get { return leftSideChannelNumber; } }
        public int RightSideChannelNumber { get { return rightSideChannelNumber; } }

        public int LeftTopChannelNumber { get { return leftTopChannelNumber; } }
        public int RightTopChannelNumber { get { return rightTopChannelNumber; } }

        public int LeftRearChannelNumber { get { return leftRearChannelNumber; } }
        public int RightRearChannelNumber { get { return rightRearChannelNumber; } }


        /// <summary>
        /// The bridge flags come straight from the matching switch case and are false for any
        /// layout not listed there. They raise no PropertyChanged.
        /// </summary>
        public bool IsBridged34 { get { return isBridged34; } }
        public bool IsBridged56 { get { return isBridged56; } }
        public bool IsBridged78 { get { return isBridged78; } }

        /// <summary>
        /// A plain flag with no change notification. Nothing else in this class reads it.
        /// </summary>
        public bool IsMusic { get { return isMusic; } set { isMusic = value; } }

        // Subwoofer trimming offsets
        public double Sub1TrimOffset { get { return sub1TrimOffset; } set { sub1TrimOffset = value; } }
        /// <summary>
        /// Trims start at 0, are not touched by layout changes and raise no PropertyChanged.
        /// </summary>
        public double Sub2TrimOffset { get { return sub2TrimOffset; } set { sub2TrimOffset = value; } }
        public double SubTrim { get { return subTrim; } set { subTrim = value; } }

        // System distances
        public DistanceToSpeaker DistanceToLeftSpeaker { get { return distanceToLeftSpeaker; } set { distanceToLeftSpeaker = value; } }
        /// <summary>
        /// Setters replace the object outright. A later layout change keeps it only if its
        /// speaker's channel is not -1, and SetDistances writes into whichever object is current.
        /// If null is assigned here, AverageDistanceToChair throws NullReferenceException until a
        /// layout change replaces the null.
        /// </summary>
        public DistanceToSpeaker DistanceToCenterSpeaker { get { return distanceToCenterSpeaker; } set { distanceToCenterSpeaker = value; } }
        public DistanceToSpeaker DistanceToRightSpeaker { get { return distanceToRightSpeaker; } set { distanceToRightSpeaker = value; } }
        public DistanceToSpeaker DistanceToLeftSubSpeaker { get { return distanceToLeftSubSpeaker; } set { distanceToLeftSubSpeaker = value; } }
        public DistanceToSpeaker DistanceToRightSubSpeaker { get { return distanceToRightSubSpeaker; } set { distanceToRightSubSpeaker = value; } }
        public DistanceToSpeaker DistanceToCenterSubSpeaker { get { return distanceToCenterSubSpeaker; } set { distanceToCenterSubSpeaker = value; } }
        public DistanceToSpeaker DistanceToRearSubSpeaker { get { return distanceToRearSubSpeaker; } set { distanceToRearSubSpeaker = value; } }
        public DistanceToSpeaker DistanceToLeftSideSpeaker { get { return distanceToLeftSideSpeaker; } set { distanceToLeftSideSpeaker = value; } }
        public DistanceToSpeaker DistanceToRightSideSpeaker { get { return distanceToRightSideSpeaker; } set { distanceToRightSideSpeaker = value; } }

        public DistanceToSpeaker DistanceToLeftTopSpeaker { get { return distanceToLeftTopSpeaker; } set { distanceToLeftTopSpeaker = value; } }
        public DistanceToSpeaker DistanceToRightTopSpeaker { get { return distanceToRightTopSpeaker; } set { distanceToRightTopSpeaker = value; } }
        public DistanceToSpeaker DistanceToLeftRearSpeaker { get { return distanceToLeftRearSpeaker; } set { distanceToLeftRearSpeaker = value; } }
        public DistanceToSpeaker DistanceToRightRearSpeaker { get { return distanceToRightRearSpeaker; } set { distanceToRightRearSpeaker = value; } }

        /// <summary>
        /// SetSurfaces computes these from the layout string rather than from channel numbers. The
        /// exception is HasSub2, which counts positive sub channels. SignalAll raises all of them.
        /// </summary>
        public bool HasAtmos { get { return hasAtmos; } }
        public bool HasSub1 { get { return hasSub1; } }
        public bool HasSub2 { get { return hasSub2; } }
        public bool HasSides { get { return hasSides; } }
        public bool HasRears { get { return hasRears; } }
        public bool HasLeft { get { return hasLeft; } }
        public bool HasRight { get { return hasRight; } }
        public bool HasCenter { get { return hasCenter; } }

        /// <summary>
        /// Each brush is LightGray when its matching Has flag is true and the #FF444444 brush
        /// otherwise. The LightGray field initializers are overwritten by the SetSurfaces call that
        /// every constructor makes.
        /// </summary>
        public Brush AtmosForegroundColor { get { return atmosForegroundColor; } }
        public Brush Sub1ForegroundColor { get { return sub1ForegroundColor; } }
        public Brush Sub2ForegroundColor { get { return sub2ForegroundColor; } }
        public Brush SideForegroundColor { get { return sideForegroundColor; } }
        public Brush RearForegroundColor { get { return rearForegroundColor; } }
        public Brush LeftForegroundColor { get { return leftForegroundColor; } }
        public Brush RightForegroundColor { get { return rightForegroundColor; } }
        public Brush CenterForegroundColor { get { return centerForegroundColor; } }


        /// <summary>
        /// SetModels fills these fields and GetModelString joins them in this order: Left, Right,
        /// Center, Side, Sub1, Sub2, Top, Rear. They start as null.
        /// </summary>
        public String LeftModel;
        public String RightModel;
        public String CenterModel;
        public String SideModel;
        public String Sub1Model;
        public String Sub2Model;
        public String TopModel;
        public String RearModel;
        /// <summary>
        /// RallarexModel and LastUpdate start as empty strings and are not part of the model
        /// string.
        /// </summary>
        public String RallarexModel = "";
        public String LastUpdate = "";

        // internal methods
        private void ResetChanels()
        {
            // -1 marks a speaker as absent, so each switch case in ResetChanelLayout only has to
            // assign the speakers it uses. hasAtmos is not reset here; SetSurfaces sets it.
            // numberOfSubs is set there only for a non-empty layout.
            leftChannelNumber = -1;
            centerChannelNumber = -1;
            rightChannelNumber = -1;

            leftSubChannelNumber = -1;
            rightSubChannelNumber = -1;
            centerFrontSubChannelNumber = -1;
            rearSubChannelNumber = -1;

            leftSideChannelNumber = -1;
            rightSideChannelNumber = -1;

            leftTopChannelNumber = -1;
            rightTopChannelNumber = -1;

            leftRearChannelNumber = -1;
            rightRearChannelNumber = -1;

            isBridged34 = false;
            isBridged56 = false;
            isBridged78 = false;
        }

        /// <summary>
        /// Channels still at -1, and speakers without a distance object, get a fresh
        /// DistanceToSpeaker. Assigned channels, including those on 0, keep the object they already
        /// had. After a layout change, values survive for speakers that remain in use. On a new
        /// instance every speaker gets a distance object.
        /// </summary>
        private void ResetDistances()
        {
            if (leftChannelNumber == -1 || distanceToLeftSpeaker == null)
            {
                distanceToLeftSpeaker = new DistanceToSpeaker();
            }

            if (rightChannelNumber == -1 || distanceToRightSpeaker == null)
            {
                distanceToRightSpeaker = new DistanceToSpeaker();
            }

            if (centerChannelNumber == -1 || distanceToCenterSpeaker == null)
            {
                distanceToCenterSpeaker = new DistanceToSpeaker();
            }

            if (leftSubChannelNumber == -1 || distanceToLeftSubSpeaker == null)
            {
                distanceToLeftSubSpeaker = new DistanceToSpeaker();
            }

            if (rightSubChannelNumber == -1 || distanceToRightSubSpeaker == null)
            {
                distanceToRightSubSpeaker = new DistanceToSpeaker();
            }

            if (centerFrontSubChannelNumber == -1 || distanceToCenterSubSpeaker == null)
            {
                distanceToCenterSubSpeaker = new DistanceToSpeaker();
            }


            // Layouts that put the rear sub on 0 keep its distance object across layout changes,
            // even though GetDistanceString still writes -1 for it.
            if (rearSubChannelNumber == -1 || distanceToRearSubSpeaker == null)
            {
                distanceToRearSubSpeaker = new DistanceToSpeaker();
            }

            if (leftSideChannelNumber == -1 || distanceToLeftSideSpeaker == null)
            {
                distanceToLeftSideSpeaker = new DistanceToSpeaker();
            }

            if (rightSideChannelNumber == -1 || distanceToRightSideSpeaker == null)
            {
                distanceToRightSideSpeaker = new DistanceToSpeaker();
            }

            if (leftTopChannelNumber == -1 || distanceToLeftTopSpeaker == null)
            {
                distanceToLeftTopSpeaker = new DistanceToSpeaker();
            }

            if (rightTopChannelNumber == -1 || distanceToRightTopSpeaker == null)
            {
                distanceToRightTopSpeaker = new DistanceToSpeaker();
            }

            if (leftRearChannelNumber == -1 || distanceToLeftRearSpeaker == null)
            {
                distanceToLeftRearSpeaker = new DistanceToSpeaker();
            }

            if (rightRearChannelNumber == -1 || distanceToRightRearSpeaker == null)
            {
                distanceToRightRearSpeaker = new DistanceToSpeaker();
            }
        }

        #region Setting and getting model strings
        /// <summary>
        /// Joins the eight model fields with commas, always seven separators. A null field adds an
        /// empty token, so a LeftModel of "A" with all other fields null gives "A,,,,,,,". A model
        /// name containing a comma would shift every later field when SetModels reads the string
        /// back.
        /// </summary>
        public string GetModelString()
        {
            return LeftModel + "," +
                RightModel + "," +
                CenterModel + "," +
                SideModel + "," +
                Sub1Model + "," +
                Sub2Model + "," +
                TopModel + "," +
                RearModel;
        }

        /// <summary>
        /// Reads tokens by position in the GetModelString order. With fewer than eight tokens the
        /// remaining models stay unchanged, and extra tokens are ignored. An empty string yields
        /// one empty token, so only LeftModel becomes "". A null argument throws
        /// NullReferenceException at Split. The method always returns true.
        /// </summary>
        public bool SetModels(string modelString)
        {
            string[] tokens = modelString.Split(',');
            if (tokens.Count() > 0)
            {
                LeftModel = tokens[0];
            }

            if (tokens.Count() > 1)
            {
                RightModel = tokens[1];
            }

            if (tokens.Count() > 2)
            {
                CenterModel = tokens[2];
            }

            if (tokens.Count() > 3)
            {
                SideModel = tokens[3];
            }

            if (tokens.Count() > 4)
            {
                Sub1Model = tokens[4];
            }

            if (tokens.Count() > 5)
            {
                Sub2Model = tokens[5];
            }

            if (tokens.Count() > 6)
            {
                TopModel = tokens[6];
            }

            if (tokens.Count() > 7)
            {
                RearModel = tokens[7];
            }
            return true;
        }
        #endregion

        #region Setting and getting distances
        /// <summary>
        /// Builds three parallel lists with one entry per speaker, thirteen each, and every entry
        /// is followed by a comma. For "2.0" with a left chair distance of 2.5 and a right one of
        /// 2.6, the chair list is "2.5,2.6," followed by eleven "-1," entries. The method always
        /// returns true.
        /// </summary>
        public bool GetDistanceString(out string distanceToChair, out string distanceToWall, out string distanceToCorner)
        {
            // pass in new strings to be added to.
            distanceToChair = ""; // distance to the chair
            distanceToWall = ""; // distance to the wall behind the chair
            distanceToCorner = ""; // distance to the corners.

            // This call order fixes the token index of each speaker for SetDistances: left 0,
            // right 1, center 2, left sub 3, right sub 4, center sub 5, rear sub 6, left side 7,
            // right side 8, left top 9, right top 10, left rear 11, right rear 12.
            AddDistanceString(leftChannelNumber, distanceToLeftSpeaker, ref distanceToChair, ref distanceToWall, ref distanceToCorner);
            AddDistanceString(rightChannelNumber, distanceToRightSpeaker, ref distanceToChair, ref distanceToWall, ref distanceToCorner);
            AddDistanceString(centerChannelNumber, distanceToCenterSpeaker, ref distanceToChair, ref distanceToWall, ref distanceToCorner);

            AddDistanceString(leftSubChannelNumber, distanceToLeftSubSpeaker, ref distanceToChair, ref distanceToWall, ref distanceToCorner);
            AddDistanceString(rightSubChannelNumber, distanceToRightSubSpeaker, ref distanceToChair, ref distanceToWall, ref distanceToCorner);
            AddDistanceString(centerFrontSubChannelNumber, distanceToCenterSubSpeaker, ref distanceToChair, ref distanceToWall, ref distanceToCorner);
            AddDistanceString(rearSubChannelNumber, distanceToRearSubSpeaker, ref distanceToChair, ref distanceToWall, ref distanceToCorner);

            AddDistanceString(leftSideChannelNumber, distanceToLeftSideSpeaker, ref distanceToChair, ref distanceToWall, ref distanceToCorner);
            AddDistanceString(rightSideChannelNumber, distanceToRightSideSpeaker, ref distanceToChair, ref distanceToWall, ref distanceToCorner);

            AddDistanceString(leftTopChannelNumber, distanceToLeftTopSpeaker, ref distanceToChair, ref distanceToWall, ref distanceToCorner);
            AddDistanceString(rightTopChannelNumber, distanceToRightTopSpeaker, ref distanceToChair, ref distanceToWall, ref distanceToCorner);

            AddDistanceString(leftRearChannelNumber, distanceToLeftRearSpeaker, ref distanceToChair, ref distanceToWall, ref distanceToCorner);
            AddDistanceString(rightRearChannelNumber, distanceToRightRearSpeaker, ref distanceToChair, ref distanceToWall, ref distanceToCorner);
            return true;
        }

        /// <summary>
        /// Appends one entry to each list. The entry is the speaker's three distances formatted
        /// with the invariant culture, so the text doesn't depend on the user's culture. It is "-1"
        /// instead when the channel is -1 or 0 or the object is null. A stored distance of -1 also
        /// prints as "-1", so a reader of the lists can't tell these cases apart.
        /// </summary>
        private bool AddDistanceString(int channel, DistanceToSpeaker dist, ref string distanceToChair, ref string distanceToWall, ref string distanceToCorner)
        {
            if ((dist != null) && (channel > 0))
            {
                distanceToChair += dist.DistanceToChair.ToString(CultureInfo.InvariantCulture) + ",";
                distanceToWall += dist.DistanceToWall.ToString(CultureInfo.InvariantCulture) + ",";
                distanceToCorner += dist.DistanceToCorner.ToString(CultureInfo.InvariantCulture) + ",";
            }
            else
            {
                distanceToChair += "-1,";
                distanceToWall += "-1,";
                distanceToCorner += "-1,";
            }
            return true;
        }

        /// <summary>
        /// Token positions 0 to 12 must match the order written by GetDistanceString. The trailing
        /// comma gives a 14th, empty token that is never read. A shorter list leaves the later
        /// speakers unchanged. An empty token within 0 to 12 throws FormatException. Values are
        /// parsed with the invariant culture, as ToString wrote them. Speakers whose distance is null
        /// are skipped.
        /// </summary>
        public bool SetDistances(string distanceToChair, string distanceToWall, string distanceToCorner)
        {
            // Each list is indexed on its own, so the three lists may differ in length, and a
            // missing token leaves just that one distance unchanged. A null argument throws
            // NullReferenceException here, before any speaker is updated.
            string[] tokensChair = distanceToChair.Split(',');
            string[] tokensWall = distanceToWall.Split(',');
            string[] tokensCorner = distanceToCorner.Split(',');
            // A "-1" token, which GetDistanceString writes for unassigned speakers, is stored as
            // -1, and getAverageDistanceToChair then leaves that speaker out.
            if (distanceToLeftSpeaker != null)
            {
                int index = 0;
                if (tokensChair.Count() > index)
                {
                    distanceToLeftSpeaker.DistanceToChair = Convert.ToDouble(tokensChair[index], CultureInfo.InvariantCulture);
                }
                if (tokensWall.Count() > index)
                {
                    distanceToLeftSpeaker.DistanceToWall = Convert.ToDouble(tokensWall[index], CultureInfo.InvariantCulture);
                }
                if (tokensCorner.Count() > index)
                {
                    distanceToLeftSpeaker.DistanceToCorner = Convert.ToDouble(tokensCorner[index], CultureInfo.InvariantCulture);
                }
            }

            if (distanceToRightSpeaker != null)
            {
                int index = 1;
                if (tokensChair.Count() > index)
                {
                    distanceToRightSpeaker.DistanceToChair = Convert.ToDouble(tokensChair[index], CultureInfo.InvariantCulture);
                }
                if (tokensWall.Count() > index)
                {
                    distanceToRightSpeaker.DistanceToWall = Convert.ToDouble(tokensWall[index], CultureInfo.InvariantCulture);
                }
                if (tokensCorner.Count() > index)
                {
                    distanceToRightSpeaker.DistanceToCorner = Convert.ToDouble(tokensCorner[index], CultureInfo.InvariantCulture);
                }
            }
            if (distanceToCenterSpeaker != null)
            {
                int index = 2;
                if (tokensChair.Count() > index)
                {
                    distanceToCenterSpeaker.DistanceToChair = Convert.ToDouble(tokensChair[index], CultureInfo.InvariantCulture);
                }
                if (tokensWall.Count() > index)
                {
                    distanceToCenterSpeaker.DistanceToWall = Convert.ToDouble(tokensWall[index], CultureInfo.InvariantCulture);
                }
                if (tokensCorner.Count() > index)
                {
                    distanceToCenterSpeaker.DistanceToCorner = Convert.ToDouble(tokensCorner[index], CultureInfo.InvariantCulture);
                }
            }
            if (distanceToLeftSubSpeaker != null)
            {
                int index = 3;
                if (tokensChair.Count() > index)
                {
                    distanceToLeftSubSpeaker.DistanceToChair = Convert.ToDouble(tokensChair[index], CultureInfo.InvariantCulture);
                }
                if (tokensWall.Count() > index)
                {
                    distanceToLeftSubSpeaker.DistanceToWall = Convert.ToDouble(tokensWall[index], CultureInfo.InvariantCulture);
                }
                if (tokensCorner.Count() > index)
                {
                    distanceToLeftSubSpeaker.DistanceToCorner = Convert.ToDouble(tokensCorner[index], CultureInfo.InvariantCulture);
                }
            }

            if (distanceToRightSubSpeaker != null)
            {
                int index = 4;
                if (tokensChair.Count() > index)
                {
                    distanceToRightSubSpeaker.DistanceToChair = Convert.ToDouble(tokensChair[index], CultureInfo.InvariantCulture);
                }
                if (tokensWall.Count() > index)
                {
                    distanceToRightSubSpeaker.DistanceToWall = Convert.ToDouble(tokensWall[index], CultureInfo.InvariantCulture);
                }
                if (tokensCorner.Count() > index)
                {
                    distanceToRightSubSpeaker.DistanceToCorner = Convert.ToDouble(tokensCorner[index], CultureInfo.InvariantCulture);
                }
            }
            if (distanceToCenterSubSpeaker != null)
            {
                int index = 5;
                if (tokensChair.Count() > index)
                {
                    distanceToCenterSubSpeaker.DistanceToChair = Convert.ToDouble(tokensChair[index], CultureInfo.InvariantCulture);
                }
                if (tokensWall.Count() > index)
                {
                    distanceToCenterSubSpeaker.DistanceToWall = Convert.ToDouble(tokensWall[index], CultureInfo.InvariantCulture);
                }
                if (tokensCorner.Count() > index)
                {
                    distanceToCenterSubSpeaker.DistanceToCorner = Convert.ToDouble(tokensCorner[index], CultureInfo.InvariantCulture);
                }
            }
            if (distanceToRearSubSpeaker != null)
            {
                int index = 6;
                if (tokensChair.Count() > index)
                {
                    distanceToRearSubSpeaker.DistanceToChair = Convert.ToDouble(tokensChair[index], CultureInfo.InvariantCulture);
                }
                if (tokensWall.Count() > index)
                {
                    distanceToRearSubSpeaker.DistanceToWall = Convert.ToDouble(tokensWall[index], CultureInfo.InvariantCulture);
                }
                if (tokensCorner.Count() > index)
                {
                    distanceToRearSubSpeaker.DistanceToCorner = Convert.ToDouble(tokensCorner[index], CultureInfo.InvariantCulture);
                }
            }
            if (distanceToLeftSideSpeaker != null)
            {
                int index = 7;
                if (tokensChair.Count() > index)
                {
                    distanceToLeftSideSpeaker.DistanceToChair = Convert.ToDouble(tokensChair[index], CultureInfo.InvariantCulture);
                }
                if (tokensWall.Count() > index)
                {
                    distanceToLeftSideSpeaker.DistanceToWall = Convert.ToDouble(tokensWall[index], CultureInfo.InvariantCulture);
                }
                if (tokensCorner.Count() > index)
                {
                    distanceToLeftSideSpeaker.DistanceToCorner = Convert.ToDouble(tokensCorner[index], CultureInfo.InvariantCulture);
                }
            }

            if (distanceToRightSideSpeaker != null)
            {
                int index = 8;
                if (tokensChair.Count() > index)
                {
                    distanceToRightSideSpeaker.DistanceToChair = Convert.ToDouble(tokensChair[index], CultureInfo.InvariantCulture);
                }
                if (tokensWall.Count() > index)
                {
                    distanceToRightSideSpeaker.DistanceToWall = Convert.ToDouble(tokensWall[index], CultureInfo.InvariantCulture);
                }
                if (tokensCorner.Count() > index)
                {
                    distanceToRightSideSpeaker.DistanceToCorner = Convert.ToDouble(tokensCorner[index], CultureInfo.InvariantCulture);
                }
            }
            if (distanceToLeftTopSpeaker != null)
            {
                int index = 9;
                if (tokensChair.Count() > index)
                {
                    distanceToLeftTopSpeaker.DistanceToChair = Convert.ToDouble(tokensChair[index], CultureInfo.InvariantCulture);
                }
                if (tokensWall.Count() > index)
                {
                    distanceToLeftTopSpeaker.DistanceToWall = Convert.ToDouble(tokensWall[index], CultureInfo.InvariantCulture);
                }
                if (tokensCorner.Count() > index)
                {
                    distanceToLeftTopSpeaker.DistanceToCorner = Convert.ToDouble(tokensCorner[index], CultureInfo.InvariantCulture);
                }
            }

            if (distanceToRightTopSpeaker != null)
            {
                int index = 10;
                if (tokensChair.Count() > index)
                {
                    distanceToRightTopSpeaker.DistanceToChair = Convert.ToDouble(tokensChair[index], CultureInfo.InvariantCulture);
                }
                if (tokensWall.Count() > index)
                {
                    distanceToRightTopSpeaker.DistanceToWall = Convert.ToDouble(tokensWall[index], CultureInfo.InvariantCulture);
                }
                if (tokensCorner.Count() > index)
                {
                    distanceToRightTopSpeaker.DistanceToCorner = Convert.ToDouble(tokensCorner[index], CultureInfo.InvariantCulture);
                }
            }

            if (distanceToLeftRearSpeaker != null)
            {
                int index = 11;
                if (tokensChair.Count() > index)
                {
                    distanceToLeftRearSpeaker.DistanceToChair = Convert.ToDouble(tokensChair[index], CultureInfo.InvariantCulture);
                }
                if (tokensWall.Count() > index)
                {
                    distanceToLeftRearSpeaker.DistanceToWall = Convert.ToDouble(tokensWall[index], CultureInfo.InvariantCulture);
                }
                if (tokensCorner.Count() > index)
                {
                    distanceToLeftRearSpeaker.DistanceToCorner = Convert.ToDouble(tokensCorner[index], CultureInfo.InvariantCulture);
                }
            }
            if (distanceToRightRearSpeaker != null)
            {
                int index = 12;
                if (tokensChair.Count() > index)
                {
                    distanceToRightRearSpeaker.DistanceToChair = Convert.ToDouble(tokensChair[index], CultureInfo.InvariantCulture);
                }
                if (tokensWall.Count() > index)
                {
                    distanceToRightRearSpeaker.DistanceToWall = Convert.ToDouble(tokensWall[index], CultureInfo.InvariantCulture);
                }
                if (tokensCorner.Count() > index)
                {
                    distanceToRightRearSpeaker.DistanceToCorner = Convert.ToDouble(tokensCorner[index], CultureInfo.InvariantCulture);
                }
            }
            // Returns true whether or not any distance was updated.
            return true;
        }

        /// <summary>
        /// Recomputed on every read and never signaled, so bindings to it don't refresh when
        /// distances change.
        /// </summary>
        public double AverageDistanceToChair { get { return getAverageDistanceToChair(); } }

        /// <summary>
        /// Leaves a speaker out only when its chair distance is exactly -1; any other value,
        /// including 0, is counted. dist is dereferenced without a null check.
        /// </summary>
        private void addDistance(DistanceToSpeaker dist, ref int count, ref double total)
        {
            if (dist.DistanceToChair != -1)
            {
                total += dist.DistanceToChair;
                count += 1;
            }
        }

        /// <summary>
        /// Averages the chair distance over all thirteen distance fields, whether or not the layout
        /// uses those speakers. An unused speaker is left out only if its distance is -1, as
        /// SetDistances stores from the "-1" tokens. Example: center 3.0, left 2.5, right 2.5 and
        /// the rest -1 gives a total of 8.0 and a count of 3, so the result is about 2.667.
        /// </summary>
        private double getAverageDistanceToChair()
        {
            double total = 0;
            int count = 0;

            addDistance(distanceToCenterSpeaker, ref count, ref total);
            addDistance(distanceToLeftSpeaker, ref count, ref total);
            addDistance(distanceToRightSpeaker, ref count, ref total);
            addDistance(distanceToLeftSideSpeaker, ref count, ref total);
            addDistance(distanceToRightSideSpeaker, ref count, ref total);
            addDistance(distanceToLeftTopSpeaker, ref count, ref total);
            addDistance(distanceToRightTopSpeaker, ref count, ref total);
            addDistance(distanceToLeftRearSpeaker, ref count, ref total);
            addDistance(distanceToRightRearSpeaker, ref count, ref total);
            addDistance(distanceToCenterSubSpeaker, ref count, ref total);
            addDistance(distanceToLeftSubSpeaker, ref count, ref total);
            addDistance(distanceToRightSubSpeaker, ref count, ref total);
            addDistance(distanceToRearSubSpeaker, ref count, ref total);

            // When every speaker is at -1, count is 0 and this double division returns NaN rather
            // than throwing.
            return total / count;
        }
        #endregion

        /// <summary>
        /// Rebuilds the channel assignments for channelLayout. ResetChanels puts every channel at
        /// -1, the switch assigns the speakers of a known layout string, and SetSurfaces then
        /// derives the flags and brushes. An unknown string keeps every channel at -1 but still
        /// reaches SetSurfaces, which parses it. SetSurfaces overwrites the hasAtmos value set in
        /// each case with a value from the token count, which gives the same result for every
        /// listed case.
        /// </summary>
        private void ResetChanelLayout()
        {
            ResetChanels();

            // Numbers that a case skips go to no speaker. For example, "2.1" puts the left sub on
            // 1, left on 3 and right on 5, leaving 2, 4 and 6 free, and sets IsBridged34 and
            // IsBridged56. The bridge flags are set case by case and not derived from the numbers.
            switch (channelLayout)
            {
                // Left and right go on 1 and 2, with no bridge flag set.
                case "2.0":
                    leftChannelNumber = 1;
                    rightChannelNumber = 2;
                    isBridged34 = false;
                    #region atmos
                    hasAtmos = false;
                    #endregion
                    break;
                case "2.1":
                    leftSubChannelNumber = 1;
                    leftChannelNumber = 3;
                    rightChannelNumber = 5;
                    isBridged34 = true;
                    isBridged56 = true;
                    #region atmos
                    hasAtmos = false;
                    #endregion
                    break;
                case "2.2":
                    leftSubChannelNumber = 1;
                    rightSubChannelNumber = 2;
                    leftChannelNumber = 5;
                    rightChannelNumber = 7;
                    isBridged34 = true;
                    isBridged56 = true;
                    isBridged78 = true;
                    #region atmos
                    hasAtmos = false;
                    #endregion
                    break;

                case "3.0":
                    centerChannelNumber = 1;
                    leftChannelNumber = 2;
                    rightChannelNumber = 3;
                    isBridged34 = true;
                    #region atmos
                    hasAtmos = false;
                    #endregion
                    break;
                case "3.1":
                    leftSubChannelNumber = 1;
                    centerChannelNumber = 2;
                    leftChannelNumber = 3;
                    rightChannelNumber = 5;
                    isBridged34 = true;
                    isBridged56 = true;
                    #region atmos
                    hasAtmos = false;
                    #endregion
                    break;
                case "3.2":
                    leftSubChannelNumber = 1;
                    rightSubChannelNumber = 2;
                    centerChannelNumber = 3;
                    leftChannelNumber = 5;
                    rightChannelNumber = 7;
                    isBridged34 = true;
                    isBridged56 = true;
                    isBridged78 = true;
                    #region atmos
                    hasAtmos = false;
                    #endregion
                    break;
                case "3.3":
                    leftSubChannelNumber = 1;
                    rightSubChannelNumber = 2;
                    // Because the rear sub is on 0, SubChanCount counts only the subs on 1 and 2
                    // and gives 2 for "3.3", while ResetDistances still keeps the rear sub's
                    // distance object.
                    rearSubChannelNumber = 0;
                    centerChannelNumber = 3;
                    leftChannelNumber = 5;
                    rightChannelNumber = 7;
                    isBridged34 = true;
                    isBridged56 = true;
                    isBridged78 = true;
                    #region atmos
                    hasAtmos = false;
                    #endregion
                    break;
                case "4.0":
                    leftChannelNumber = 1;
                    rightChannelNumber = 2;
                    // The rears take 3 and 5, with IsBridged34 and IsBridged56 set. This case
                    // assigns no sub, so SubChanCount is 0, and HasSub1 is false from the second
                    // token, 0.
                    rightRearChannelNumber = 3;
                    leftRearChannelNumber = 5;
                    isBridged34 = true;
                    isBridged56 = true;
                    #region atmos
                    hasAtmos = false;
                    #endregion
                    break;
                case "4.1":
                    leftSubChannelNumber = 1;
                    leftChannelNumber = 2;
                    rightChannelNumber = 3;
                    rightRearChannelNumber = 5;
                    leftRearChannelNumber = 7;
                    isBridged34 = true;
                    isBridged56 = true;
                    isBridged78 = true;
                    #region atmos
                    hasAtmos = false;
                    #endregion
                    break;
                case "4.2":
                    leftSubChannelNumber = 1;
                    // With the right sub on 0, "4.2" has a SubCount of 2 from its second token but
                    // a SubChanCount of 1, and its right sub distance is written as -1.
                    rightSubChannelNumber = 0;
                    leftChannelNumber = 2;
                    rightChannelNumber = 3;
                    rightRearChannelNumber = 5;
                    leftRearChannelNumber = 7;
                    isBridged34 = true;
                    isBridged56 = true;
                    isBridged78 = true;
                    #region atmos
                    hasAtmos = false;
                    #endregion
                    break;
                case "4.3":
                    leftSubChannelNumber = 1;
                    rightSubChannelNumber = 2;
                    rearSubChannelNumber = 0;
                    leftChannelNumber = 3;
                    rightChannelNumber = 5;
                    rightRearChannelNumber = 7;
                    leftRearChannelNumber = 8;
                    isBridged34 = true;
                    isBridged56 = true;
                    #region atmos
                    hasAtmos = false;
                    #endregion
                    break;
                // The three-token cases put the speakers on 3 to 8, one channel each, and set no
                // bridge flags.
                case "4.1.2":
                    leftSubChannelNumber = 1;
                    leftChannelNumber = 3;
                    rightChannelNumber = 4;
                    rightRearChannelNumber = 5;
                    leftRearChannelNumber = 6;
                    rightTopChannelNumber = 7;
                    leftTopChannelNumber = 8;
                    #region atmos
                    hasAtmos = true;
                    #endregion
                    break;
                case "4.2.2":
                    leftSubChannelNumber = 1;
                    rightSubChannelNumber = 0;
                    leftChannelNumber = 3;
                    rightChannelNumber = 4;
                    rightRearChannelNumber = 5;
                    leftRearChannelNumber = 6;
                    rightTopChannelNumber = 7;
                    leftTopChannelNumber = 8;
                    #region atmos
                    hasAtmos = true;
                    #endregion
                    break;
                case "4.3.2":
                    leftSubChannelNumber = 1;
                    rightSubChannelNumber = 2;
                    rearSubChannelNumber = 0;
                    leftChannelNumber = 3;
                    rightChannelNumber = 4;
                    rightRearChannelNumber = 5;
                    leftRearChannelNumber = 6;
                    rightTopChannelNumber = 7;
                    leftTopChannelNumber = 8;
                    #region atmos
                    hasAtmos = true;
                    #endregion
                    break;
                case "5.0":
                    leftChannelNumber = 1;
                    centerChannelNumber = 2;
                    rightChannelNumber = 3;
                    rightRearChannelNumber = 5;
                    leftRearChannelNumber = 7;
                    isBridged34 = true;
                    #region atmos
                    hasAtmos = false;
                    #endregion
                    break;
                case "5.1":
                    leftSubChannelNumber = 1;
                    centerChannelNumber = 2;
                    leftChannelNumber = 3;
                    rightChannelNumber = 5;
                    rightRearChannelNumber = 7;
                    leftRearChannelNumber = 8;
                    isBridged34 = true;
                    isBridged56 = true;
                    #region atmos
                    hasAtmos = false;
                    #endregion
                    break;
                case "5.2":
                    leftSubChannelNumber = 1;
                    rightSubChannelNumber = 0;
                    centerChannelNumber = 2;
                    leftChannelNumber = 3;
                    rightChannelNumber = 5;
                    rightRearChannelNumber = 7;
                    leftRearChannelNumber = 8;
                    isBridged34 = true;
                    isBridged56 = true;
                    #region atmos
                    hasAtmos = false;
                    #endregion
                    break;
                case "5.3":
                    leftSubChannelNumber = 1;
                    rightSubChannelNumber = 2;
                    rearSubChannelNumber = 0;
                    centerChannelNumber = 3;
                    leftChannelNumber = 5;
                    rightChannelNumber = 6;
                    rightRearChannelNumber = 7;
                    leftRearChannelNumber = 8;
                    isBridged34 = true;
                    #region atmos
                    hasAtmos = false;
                    #endregion
                    break;
                case "5.1.2":
                    leftSubChannelNumber = 1;
                    centerChannelNumber = 2;
                    leftChannelNumber = 3;
                    rightChannelNumber = 4;
                    rightRearChannelNumber = 5;
                    leftRearChannelNumber = 6;
                    rightTopChannelNumber = 7;
                    leftTopChannelNumber = 8;
                    #region atmos
                    hasAtmos = true;
                    #endregion
                    break;
                case "5.2.2":
                    leftSubChannelNumber = 1;
                    rightSubChannelNumber = 0;
                    centerChannelNumber = 2;
                    leftChannelNumber = 3;
                    rightChannelNumber = 4;
                    rightRearChannelNumber = 5;
                    leftRearChannelNumber = 6;
                    rightTopChannelNumber = 7;
                    leftTopChannelNumber = 8;
                    #region atmos
                    hasAtmos = true;
                    #endregion
                    break;
                // Sets IsBridged34 with right on 3 and leaves 4 free. "7.1" and "7.2" put right on
                // 4 and set no bridge flag.
                case "7.0":
                    centerChannelNumber = 1;
                    leftChannelNumber = 2;
                    rightChannelNumber = 3;
                    rightSideChannelNumber = 5;
                    leftSideChannelNumber = 6;
                    rightRearChannelNumber = 7;
                    leftRearChannelNumber = 8;
                    isBridged34 = true;
                    #region atmos
                    hasAtmos = false;
                    #endregion
                    break;
                // Uses each of the channels 1 to 8 exactly once.
                case "7.1":
                    leftSubChannelNumber = 1;
                    centerChannelNumber = 2;
                    leftChannelNumber = 3;
                    rightChannelNumber = 4;
                    rightSideChannelNumber = 5;
                    leftSideChannelNumber = 6;
                    rightRearChannelNumber = 7;
                    leftRearChannelNumber = 8;
                    #region atmos
                    hasAtmos = false;
                    #endregion
                    break;
                case "7.2":
                    rightSubChannelNumber = 0;
                    leftSubChannelNumber = 1;
                    centerChannelNumber = 2;
                    leftChannelNumber = 3;
                    rightChannelNumber = 4;
                    rightSideChannelNumber = 5;
                    leftSideChannelNumber = 6;
                    rightRearChannelNumber = 7;
                    leftRearChannelNumber = 8;
                    #region atmos
                    hasAtmos = false;
                    #endregion
                    break;
            }
            // Runs after the switch because SubChanCount, which decides hasSub2, reads the channel
            // numbers just assigned.
            SetSurfaces(channelLayout);
        }

        #region Surface accessors
        /// <summary>
        /// The subwoofer count from the layout's second token, for example 2 for "5.2". It is not
        /// signaled and keeps its previous value when the layout is empty or null.
        /// </summary>
        public int SubCount { get { return numberOfSubs; } }

        /// <summary>
        /// Counts the left, right, rear and center sub channels that are greater than 0, skipping
        /// both -1 and 0. Example: "5.3" has the left sub on 1, the right sub on 2 and the rear sub
        /// on 0, which gives 2.
        /// </summary>
        public int SubChanCount()
        {
            int chk = 0;
            if (LeftSubChannelNumber > 0)
            {
                chk++;
            }
            if (RightSubChannelNumber > 0)
            {
                chk++;
            }
            if (RearSubChannelNumber > 0)
            {
                chk++;
            }
            if (CenterSubChannelNumber > 0)
            {
                chk++;
            }

            return chk;
        }

        /// <summary>
        /// Derives the display flags from the layout string. A third token means Atmos, the second
        /// token is the sub count, and the first token decides sides (above 6), rears (above 3) and
        /// center (odd). HasSub2 comes from SubChanCount instead. Example "5.1.2": Atmos, Sub1,
        /// rears and center are true, while Sub2 and sides are false. Each flag then picks
        /// LightGray or the #FF444444 brush, and SignalAll notifies bindings.
        /// </summary>
        private void SetSurfaces(string layout)
        {
            var bc = new BrushConverter();

            // For a null or empty layout everything is switched off and dark, and numberOfSubs is
            // not touched.
            if (String.IsNullOrEmpty(layout))
            {
                hasLeft = false;
                hasRight = false;
                hasCenter = false;
                #region atmos
                hasAtmos = false;
                #endregion
                hasSub1 = false;
                hasSub2 = false;
                hasSides = false;
                hasRears = false;

                atmosForegroundColor
                    = (Brush)bc.ConvertFromString("#FF444444");
                sub1ForegroundColor
                    = (Brush)bc.ConvertFromString("#FF444444");
                sub2ForegroundColor
                    = (Brush)bc.ConvertFromString("#FF444444");
                sideForegroundColor
                    = (Brush)bc.ConvertFromString("#FF444444");
                rearForegroundColor
                    = (Brush)bc.ConvertFromString("#FF444444");
                leftForegroundColor
                    = (Brush)bc.ConvertFromString("#FF444444");
                rightForegroundColor
                    = (Brush)bc.ConvertFromString("#FF444444");
                centerForegroundColor
                    = (Brush)bc.ConvertFromString("#FF444444");

                // The early return skips the SignalAll at the end of the method, so this branch
                // signals on its own.
                SignalAll();
                return;
            }

            // A string without '.' yields one token, and tokens[1] then throws
            // IndexOutOfRangeException. A non-integer part throws FormatException from int.Parse.
            // Either way the channels have already been reset and no flags are signaled. Tokens
            // after the third are ignored.
            var tokens = layout.Split(new char[] { '.' });

            hasAtmos = (tokens.Length > 2);
            // hasSub1 follows the declared count, so it is true for "4.2" even though only one sub
            // channel there is positive.
            hasSub1 = int.Parse(tokens[1]) > 0;
            numberOfSubs = int.Parse(tokens[1]);
            // Counts positive sub channels, so "3.2" gives true with subs on 1 and 2. "5.2" and
            // "7.2" give false because their second sub is on 0.
            hasSub2 = SubChanCount() > 1;
            // Sides need a first token of 7 or more, and rears need 4 or more. Among the listed
            // layouts, that means only the "7.x" layouts have sides, while the 4, 5 and 7 layouts
            // have rears.
            hasSides = int.Parse(tokens[0]) > 6;
            hasRears = int.Parse(tokens[0]) > 3;
            // An odd first token means a center speaker: 3, 5 and 7 give true, and 2 and 4 give
            // false.
            hasCenter = !((int.Parse(tokens[0]) % 2) == 0);
            // Left and right are on for every non-empty layout, so their brushes below always end
            // up LightGray on this path.
            hasLeft = true;
            hasRight = true;

            if (hasAtmos)
            {
                atmosForegroundColor
                    = System.Windows.Media.Brushes.LightGray;
            }
            else
            {
                atmosForegroundColor
                    = (Brush)bc.ConvertFromString("#FF444444");
            }

            if (hasSub1)
            {
                sub1ForegroundColor
                    = System.Windows.Media.Brushes.LightGray;
            }
            else
            {
                sub1ForegroundColor
                    = (Brush)bc.ConvertFromString("#FF444444");
            }

            if (hasSub2)
            {
                sub2ForegroundColor
                    = System.Windows.Media.Brushes.LightGray;
            }
            else
            {
                sub2ForegroundColor
                    = (Brush)bc.ConvertFromString("#FF444444");
            }

            if (hasSides)
            {
                sideForegroundColor
                    = System.Windows.Media.Brushes.LightGray;
            }
            else
            {
                sideForegroundColor
                    = (Brush)bc.ConvertFromString("#FF444444");
            }


            if (hasRears)
            {
                rearForegroundColor
                    = System.Windows.Media.Brushes.LightGray;
            }
            else
            {
                rearForegroundColor
                    = (Brush)bc.ConvertFromString("#FF444444");
            }


            if (hasLeft)
            {
                leftForegroundColor
                    = System.Windows.Media.Brushes.LightGray;
            }
            else
            {
                leftForegroundColor
                    = (Brush)bc.ConvertFromString("#FF444444");
            }


            if (hasRight)
            {
                rightForegroundColor
                    = System.Windows.Media.Brushes.LightGray;
            }
            else
            {
                rightForegroundColor
                    = (Brush)bc.ConvertFromString("#FF444444");
            }


            if (hasCenter)
            {
                centerForegroundColor
                    = System.Windows.Media.Brushes.LightGray;
            }
            else
            {
                centerForegroundColor
                    = (Brush)bc.ConvertFromString("#FF444444");
            }

            SignalAll();
        }

        /// <summary>
        /// Raises PropertyChanged for the eight Has flags and the eight brushes. Channel numbers,
        /// bridge flags, SubCount and distances are not included, so bindings to them don't refresh
        /// after a layout change.
        /// </summary>
        private void SignalAll()
        {
            Signal("AtmosForegroundColor");
            Signal("Sub1ForegroundColor");
            Signal("Sub2ForegroundColor");
            Signal("SideForegroundColor");
            Signal("RearForegroundColor");
            Signal("LeftForegroundColor");
            Signal("RightForegroundColor");
            Signal("CenterForegroundColor");
            Signal("HasAtmos");
            Signal("HasSub1");
            Signal("HasSub2");
            Signal("HasSides");
            Signal("HasRears");
            Signal("HasLeft");
            Signal("HasRight");
            Signal("HasCenter");
        }
        #endregion


        #region internal properties
        /// <summary>
        /// Stored as given and parsed by ResetChanelLayout and SetSurfaces on each layout change.
        /// </summary>
        String channelLayout;
        int leftChannelNumber;
        int centerChannelNumber;
        int rightChannelNumber;

        int leftSubChannelNumber;
        int rightSubChannelNumber;
        int centerFrontSubChannelNumber;
        int rearSubChannelNumber;

        int leftSideChannelNumber;
        int rightSideChannelNumber;

        int leftTopChannelNumber;
        int rightTopChannelNumber;

        int leftRearChannelNumber;
        int rightRearChannelNumber;

        bool isBridged34;
        bool isBridged56;
        bool isBridged78;

        bool isMusic;

        // Subwoofer trim
        Double sub1TrimOffset = 0;
        Double sub2TrimOffset = 0;
        Double subTrim = 0;

        // front speaker  distance
        DistanceToSpeaker distanceToLeftSpeaker;
        DistanceToSpeaker distanceToRightSpeaker;
        DistanceToSpeaker distanceToCenterSpeaker;
        DistanceToSpeaker distanceToLeftSubSpeaker;
        DistanceToSpeaker distanceToRightSubSpeaker;
        DistanceToSpeaker distanceToCenterSubSpeaker;
        DistanceToSpeaker distanceToRearSubSpeaker;

        // 5.x + 1 distance
        DistanceToSpeaker distanceToLeftSideSpeaker;
        DistanceToSpeaker distanceToRightSideSpeaker;

        // Atmos distance
        DistanceToSpeaker distanceToLeftTopSpeaker;
        DistanceToSpeaker distanceToRightTopSpeaker;

        // speaker distance
        DistanceToSpeaker distanceToLeftRearSpeaker;
        DistanceToSpeaker distanceToRightRearSpeaker;

        bool hasAtmos;
        bool hasSides;
        bool hasSub1;
        bool hasSub2;
        bool hasRears;
        bool hasLeft;
        bool hasRight;
        bool hasCenter;

        /// <summary>
        /// Differs from SubChanCount whenever a sub sits on channel 0, as in "5.2", where this is 2
        /// and SubChanCount is 1.
        /// </summary>
        int numberOfSubs;

        Brush atmosForegroundColor = System.Windows.Media.Brushes.LightGray;
        Brush sub1ForegroundColor = System.Windows.Media.Brushes.LightGray;
        Brush sub2ForegroundColor = System.Windows.Media.Brushes.LightGray;
        Brush sideForegroundColor = System.Windows.Media.Brushes.LightGray;
        Brush rearForegroundColor = System.Windows.Media.Brushes.LightGray;
        Brush leftForegroundColor = System.Windows.Media.Brushes.LightGray;
        Brush rightForegroundColor = System.Windows.Media.Brushes.LightGray;
        Brush centerForegroundColor = System.Windows.Media.Brushes.LightGray;

        public virtual String DisplayName { get; protected set; }
        /// <summary>
        /// Conditional("DEBUG") removes calls to this method from builds without the DEBUG symbol.
        /// The method looks up propertyName among the object's TypeDescriptor properties and throws
        /// only when the name is missing and ThrowOnInvalidPropertyName is true.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        [System.Diagnostics.DebuggerStepThrough]
        public void VerifyPropertyName(String propertyName)
        {
            // Verify that the property name matches a real,  
            // public, instance property on this object.
            if (TypeDescriptor.GetProperties(this)[propertyName] == null)
            {
                string msg = "Invalid property name: " + propertyName;

                if (ThrowOnInvalidPropertyName) throw new Exception(msg);
            }
        }

        /// <summary>
        /// Defaults to false and has a private setter, so only a subclass override can make
        /// VerifyPropertyName throw.
        /// </summary>
        protected virtual bool ThrowOnInvalidPropertyName { get; private set; }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given name when a handler is attached. With no handler,
        /// as during construction, it does nothing.
        /// </summary>
        protected virtual void Signal(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChangedEventArgs e = new PropertyChangedEventArgs(propertyName);
                PropertyChanged(this, e);
            }
        }
        /// <summary>
        /// Raises one event per name, in the order given.
        /// </summary>
        protected virtual void Signal(params string[] propertyNames)
        {
            foreach (string propertyName in propertyNames) Signal(propertyName);
        }
        #endregion
    }
}
