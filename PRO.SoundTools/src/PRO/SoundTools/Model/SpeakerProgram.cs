/*
 * Wraps one speaker library entry that is deserialized from a .pml file. It exposes the entry's
 * properties read-only, except Name, whose setter flags the program as modified. Channel object
 * and parameter queries go straight to the wrapped speaker. The static loader scans the standard
 * Speaker folder and an optional custom Speaker folder. It returns the latest programs sorted by
 * description, followed by the legacy programs sorted the same way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Collections.ObjectModel;

using RALBEVAN.RENNEDOR.Library_Objects;
using RALBEVAN.RENNEDOR.Library_Objects.BaseObjects;
using RALBEVAN.RENNEDOR.Library_Objects.LibraryEntriesRALLAREX;

namespace RALLAREX.SoundTools.Model
{
  public class SpeakerProgram
  {
    /// <summary>
    /// The wrapped entry that every property and library method reads from; only the Name setter
    /// writes to it.
    /// </summary>
    private Speaker m_LibrarySpeaker;
    /// <summary>
    /// Both constructors set this to false, and the Name setter sets it to true; only the public
    /// IsModified setter can clear it again.
    /// </summary>
    bool m_IsModified = false;

    public static SpeakerProgram CreateNewSpeakerProgram(string fileName)
    {
      return new SpeakerProgram(fileName);
    }

    protected SpeakerProgram()
    {
      m_LibrarySpeaker = new Speaker();
      m_IsModified = false;
    }

    /// <summary>
    /// Any failure while reading the file comes from Speaker.Deserialize; nothing here catches it.
    /// </summary>
    protected SpeakerProgram(string fileName)
    {
      m_LibrarySpeaker = Speaker.Deserialize(fileName);
      m_IsModified = false;
    }

    #region Program Properties

    public string Key
    {
      get { return m_LibrarySpeaker.Key; }
    }

    public string ShortKey
    {
      get { return m_LibrarySpeaker.ShortKey; }
    }

    public bool IsLatest
    {
      get { return m_LibrarySpeaker.IsLatest; }
    }

    public string Description
    {
      get { return m_LibrarySpeaker.Description; }
    }

    public string Name
    {
      get
      {
        return m_LibrarySpeaker.Name;
      }
      set
      {
        // The null test means assigning null over a null name still sets the flag, because the
        // first clause is true. Assigning the same non-null name leaves IsModified unchanged.
        if (m_LibrarySpeaker.Name == null || m_LibrarySpeaker.Name != value)
        {
          m_LibrarySpeaker.Name = value;
          IsModified = true;
        }
      }
    }

    public string ShortName
    {
      get { return m_LibrarySpeaker.ShortName; }
    }

    public bool IsModified
    {
      get { return m_IsModified; }
      set { m_IsModified = value; }
    }

    public double CompressorThreshold100w
    {
      get { return m_LibrarySpeaker.CompressorThreshold100w; }
    }

    public double CompressorThreshold300w
    {
      get { return m_LibrarySpeaker.CompressorThreshold300w; }
    }

    public bool IsSub
    {
      get { return m_LibrarySpeaker.IsSub; }
    }

    #endregion

    #region Library Methods

    public List<BaseObject> GetBaseObjectList(int channelID)
    {
      return m_LibrarySpeaker.GetBaseObjectList(channelID);
    }

    public List<BaseParameter> GetParameterList(int channelNumber)
    {
      return m_LibrarySpeaker.GetParameterList(channelNumber);
    }

    /// <summary>
    /// The caller's reference is passed on by ref, so if ReplaceParameterRAM assigns a new object
    /// to it, the caller's variable sees that object.
    /// </summary>
    public void ReplaceParameterRamValues(int channelNumber, ref BaseParameterRAM parameterRam)
    {
      m_LibrarySpeaker.ReplaceParameterRAM(channelNumber, ref parameterRam);
    }

    #endregion

    #region Static Methods

    internal static ObservableCollection<SpeakerProgram> LoadSpeakerPrograms()
    {
      List<SpeakerProgram> latestSpeakerProgramList = new List<SpeakerProgram>();
      List<SpeakerProgram> legacySpeakerProgramList = new List<SpeakerProgram>();

      DirectoryInfo rootDirectoryInfo = new DirectoryInfo(Library.RootPath() + "\\Speaker");

      FileInfo[] speakerFiles = rootDirectoryInfo.GetFiles("*.pml");
      foreach (FileInfo speakerFile in speakerFiles)
      {
        SpeakerProgram speakerProgram = SpeakerProgram.CreateNewSpeakerProgram(speakerFile.FullName);

        // IsLatest alone decides the group, so a file in either folder can end up in either list.
        if (speakerProgram.IsLatest)
        {
          latestSpeakerProgramList.Add(speakerProgram);
        }
        else
        {
          legacySpeakerProgramList.Add(speakerProgram);
        }
      }

      // Now do the same for the customer file location if the folder exists
      rootDirectoryInfo = new DirectoryInfo(Library.RootPathCustom() + "\\Speaker");

      // The custom folder is optional; when it is missing, only the standard folder's programs are
      // returned.
      if (rootDirectoryInfo.Exists)
      {
        speakerFiles = rootDirectoryInfo.GetFiles("*.pml");
        foreach (FileInfo speakerFile in speakerFiles)
        {
          SpeakerProgram speakerProgram = SpeakerProgram.CreateNewSpeakerProgram(speakerFile.FullName);

          if (speakerProgram.IsLatest)
          {
            latestSpeakerProgramList.Add(speakerProgram);
          }
          else
          {
            legacySpeakerProgramList.Add(speakerProgram);
          }
        }
      }

      // Convert the lists to sorted observable collections
      var allSortedSpeakerPrograms = latestSpeakerProgramList.OrderBy(o => o.Description).ToList();
      // Legacy programs are appended after all latest ones. For example, a latest "B" comes before
      // a legacy "A", because each group is sorted on its own.
      allSortedSpeakerPrograms.AddRange(legacySpeakerProgramList.OrderBy(o => o.Description));

      return new ObservableCollection<SpeakerProgram>(allSortedSpeakerPrograms);
    }

    #endregion
  }
}
