/*
 * Bridges DVBLink's electronic program guide data and the Media Center guide store. Through
 * MCDataBaseHelper it subscribes tuner devices to lineups and binds merged channels to guide
 * channels and to stored EPG ids. It writes incoming MCProgram lists as Program and ScheduleEntry
 * objects and prunes old entries. It reads schedule entries back as MCProgram objects for guide
 * queries and keyword searches. MCProgram start times are seconds counted from 1970-01-01, and
 * stored entries use UTC, so each conversion to and from DateTime goes through that epoch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.MediaCenter;
using Microsoft.MediaCenter.Guide;
using Microsoft.MediaCenter.Pvr;
using Microsoft.MediaCenter.Store;

namespace DVBLinkAddin
{
  /// <summary>
  /// Stateless helpers. Every method works directly on the shared object store exposed by
  /// MCDataBaseHelper.MCObjectStore, and changes persist only through the Update calls made here.
  /// </summary>
  internal static class MCGuideHelper
  {
    /// <summary>
    /// Top of the HalfStars scale that incoming ratings are scaled to in SetProgramFields.
    /// </summary>
    private const int MAX_HALF_STARS = 8;
    
    /// <summary>
    /// Each lookup is checked for null in turn, so a missing merged lineup, source lineup or device
    /// makes the whole call do nothing.
    /// </summary>
    public static void SubscribeDeviceToLineup( long device_id, long lineup_id )
    {
      // The merged lineup becomes the primary provider of the device's WMIS lineups and the
      // secondary provider of its scanned lineup, linking both kinds of source to one merged
      // lineup.
      MergedLineup main_lineup = MCDataBaseHelper.GetStoredObject<MergedLineup>( MCDataBaseHelper.GetMainLineup() );
      if( main_lineup != null )
      {
        // Add source lineup to the primary provider (only one primary provider can exist)
        Lineup mergable_lineup = MCDataBaseHelper.GetStoredObject<Lineup>( lineup_id );
        if( mergable_lineup != null )
        {
          //device is a tuner device
          Device device = MCDataBaseHelper.GetStoredObject<Device>( device_id );
          if( device != null )
          {
            // Subscribe the mergable lineup to the device
            device.SubscribeToWmisLineup( mergable_lineup );
            // The device is saved right after subscribing, before its WmisLineups and
            // ScannedLineup are read and rewired below.
            device.Update();

            // Secondary lineup(s) provide the channel service and call-sign for basic channels
            if( device.WmisLineups != null )
            {
              foreach( Lineup wmis_lineup in device.WmisLineups )
              {
                // Each lineup is changed inside its own Update delegate, so the provider link is
                // assigned and saved in one step.
                wmis_lineup.Update( delegate() { wmis_lineup.PrimaryProvider = main_lineup; } );
              }
            }

            // Primary lineup provided channel location (channel number)
            if( device.ScannedLineup != null )
            {
              device.ScannedLineup.Update( delegate() { device.ScannedLineup.SecondaryProvider = main_lineup; } );
            }

            // Update tuner
            device.Update();

            // Merge the primary provider
            main_lineup.FullMerge( false );
          }
        }
      }
    }

    /// <summary>
    /// Returns string.Empty, not null, when the channel has no bound service or the bound target is
    /// not a DVBLinkService.
    /// </summary>
    public static string GetEpgChannelId( long merged_channel_id )
    {
      string result = string.Empty;
      // The UId is looked up by merged channel id, and its Target holds the DVBLinkService that
      // carries the EPG id.
      UId service_uid = MCDataBaseHelper.GetDVBLinkServiceUId( merged_channel_id );
      if( service_uid.Target != null )
      {
        DVBLinkService service = service_uid.Target as DVBLinkService;
        if( service != null )
        {
          result = service.EpgId;
        }
      }
      return result;
    }

    /// <summary>
    /// Either edits the bound DVBLinkService in place or creates one and binds it. If the UId
    /// targets some other object type, nothing is changed.
    /// </summary>
    public static void SetEpgChannelId( long merged_channel_id, string epg_channel_id )
    {
      UId service_uid = MCDataBaseHelper.GetDVBLinkServiceUId( merged_channel_id );
      if( service_uid.Target != null )
      {
        DVBLinkService service = service_uid.Target as DVBLinkService;
        if( service != null )
        {
          service.EpgId = epg_channel_id;
          service.Update();
        }
      }
      else
      {
        // No service is bound yet, so a new one is stored first and then assigned as the UId's
        // target. The UId is saved last so it points at a stored object.
        using( DVBLinkServices services = new DVBLinkServices( MCDataBaseHelper.MCObjectStore ) )
        {
          DVBLinkService service = new DVBLinkService( epg_channel_id );
          services.Add( service );
          service.Update();
          service_uid.Target = service;
          service_uid.Update();
        }
      }
    }

    /// <summary>
    /// Matches the lineup name and the channel call sign case-insensitively. The first matching
    /// channel wins, and the result is null when none match.
    /// </summary>
    public static Channel GetWmisChannel( string provider_name, string channel_name )
    {
      Channel wmis_channel = null;

      List<long> wmis_lineups = MCDataBaseHelper.GetWmisLineups();

      foreach( long wmis_lineup_id in wmis_lineups  )
      {
        string lineup_name = MCDataBaseHelper.GetLineupName( wmis_lineup_id );
        if( string.Compare( provider_name, lineup_name, true ) == 0 )
        {
          List<long> channel_ids = MCDataBaseHelper.GetLineupChannels( wmis_lineup_id );
          foreach( long channel_id in channel_ids )
          {
            Channel lineup_channel = MCDataBaseHelper.GetStoredObject<Channel>( channel_id );
            if( lineup_channel != null && string.Compare( channel_name, lineup_channel.CallSign, true ) == 0 )
            {
              return lineup_channel;
            }
          }
        }
      }

      return wmis_channel;
    }

    /// <summary>
    /// Makes the matching WMIS channel the primary channel and keeps the former primary as a
    /// secondary. Nothing changes if no match is found.
    /// </summary>
    public static void SetWmisChannel( MergedChannel merged_channel, string provider_name, string channel_name )
    {  
      Channel wmis_channel = GetWmisChannel( provider_name, channel_name );
      if( wmis_channel != null )
      {
        Channel orig = merged_channel.PrimaryChannel;
        merged_channel.PrimaryChannel = wmis_channel;
        merged_channel.AddSecondaryChannel( orig );
        // Merging refreshes the merged channel from its new primary. The channel and its lineup
        // are then saved, in that order.
        merged_channel.FullMerge();
        merged_channel.Update();
        merged_channel.Lineup.Update();
      }
    }

    /// <summary>
    /// Undoes SetWmisChannel. The first secondary channel is promoted back to primary, but only
    /// when a secondary exists and either the merged channel or its current primary is a Standard
    /// channel.
    /// </summary>
    public static void RemoveWmisChannel( MergedChannel merged_channel )
    {
      if( ! merged_channel.IsSecondaryChannelListEmpty() )
      {
        if( merged_channel.ChannelType == ChannelType.Standard ||
            merged_channel.PrimaryChannel.ChannelType == ChannelType.Standard )
        {
          Channel first_channel = merged_channel.SecondaryChannels.First;
          merged_channel.RemoveSecondaryChannel( first_channel );
          merged_channel.PrimaryChannel = first_channel;
          merged_channel.CallSign = first_channel.CallSign;
          // A promoted channel whose Number is 0 or less keeps the merged channel's current
          // numbering. Only the call sign is copied in that case.
          if( first_channel.Number > 0 )
          {
            merged_channel.Number = first_channel.Number;
            merged_channel.OriginalNumber = first_channel.OriginalNumber;
            merged_channel.SubNumber = first_channel.SubNumber;
            merged_channel.OriginalSubNumber = first_channel.OriginalSubNumber;
          }
          merged_channel.FullMerge();
          merged_channel.Update();
          merged_channel.Lineup.Update();
        }
      }
    }

    /// <summary>
    /// Clears every schedule entry of the channel's service and resets ScheduleEndTime, leaving the
    /// service with no guide data.
    /// </summary>
    public static void CleanupDVBLinkService( MergedChannel dvblink_channel )
    {
      Service channel_service = dvblink_channel.Service;
      channel_service.ScheduleEndTime = DateTime.MinValue;

      // The entries are copied into a list first, because the private overload detaches each entry
      // from the service while it loops.
      CleanupDVBLinkService( channel_service, channel_service.ScheduleEntries.ToList() );
    }

    /// <summary>
    /// An empty program list changes nothing, including the stored entries and ScheduleEndTime.
    /// Otherwise old entries are pruned, each newer program is updated or recreated, and
    /// ScheduleEndTime is recomputed.
    /// </summary>
    public static void UpdateDVBLinkService( MergedChannel dvblink_channel, string epg_id, MCPrograms programs )
    {
      if( programs.Count > 0 )
      {
        Service channel_service = dvblink_channel.Service;

        DateTime now = DateTime.Now;
        // The cutoff is ten days before now, converted to UTC. For example, at local noon on the
        // 20th the cutoff is local noon on the 10th. Entries that ended before it are dropped, and
        // only incoming programs starting after it are written.
        DateTime before = now.Subtract( new TimeSpan( 10, 0, 0, 0 ) );
        DateTime cutoff_utc = before.ToUniversalTime();

        // The query range can return entries that run past the cutoff. Only those that have fully
        // ended by it are collected for removal.
        ScheduleEntry[] entries = channel_service.GetScheduleEntriesBetween( DateTime.MinValue, cutoff_utc );
        List<ScheduleEntry> ended_entries = new List<ScheduleEntry>();
        foreach( ScheduleEntry current in entries )
        {
          if( current.EndTime <= cutoff_utc )
          {
            ended_entries.Add( current );
          }
        }

        CleanupDVBLinkService( channel_service, ended_entries );

        foreach( MCProgram program in programs )
        {
          // The epoch-seconds start becomes a DateTime, compared with the UTC cutoff in the same
          // frame as stored entries. For example, 86400 gives 1970-01-02 00:00.
          DateTime program_start = new DateTime( 1970, 1, 1 ).Add( TimeSpan.FromSeconds( program.StartTime ) );
          if( program_start > cutoff_utc )
          {
            // An existing program with the same start and the same duration is updated in place. A
            // change in duration falls through to a full replacement.
            if( ! UpdateScheduleEntry( channel_service, program, epg_id ) )
            {
              DateTime entry_end = program_start + TimeSpan.FromSeconds( program.Duration );
              // Every entry overlapping the new program's time span is removed before it is
              // created, so replaced or shifted programs do not leave overlapping entries.
              entries = channel_service.GetScheduleEntriesBetween( program_start, entry_end );
              if( entries.Length > 0 )
              {
                CleanupDVBLinkService( channel_service, entries.ToList() );
              }

              CreateScheduleEntry( channel_service, program, epg_id );
            }
          }
        }

        // ScheduleEndTime becomes the end of the service's last schedule entry, or
        // DateTime.MinValue when none remain.
        channel_service.ScheduleEndTime = DateTime.MinValue;
        if( ! channel_service.ScheduleEntries.Empty )
        {
          ScheduleEntry last_entry = channel_service.ScheduleEntries.Last();
          if( last_entry != null )
          {
            channel_service.ScheduleEndTime = last_entry.EndTime;
          }
        }
        channel_service.Update();
      }
    }

    /// <summary>
    /// Returns null both when no entries fall in the range and when any error occurs. Callers must
    /// handle null, not an empty list. Entries that GetProgramInfo cannot convert are skipped.
    /// </summary>
    public static MCPrograms GetEpgData( Service service, DateTime start_time, DateTime end_time, bool is_epg_short )
    {
      MCPrograms programs = null;
      try
      {
        ScheduleEntry[] entries = service.GetScheduleEntriesBetween( start_time, end_time );
        if( entries.Length > 0 )
        {
          programs = new MCPrograms();
          foreach( ScheduleEntry entry in entries )
          {
            MCProgram program_info = GetProgramInfo( entry, is_epg_short );
            if( program_info != null )
            {
              programs.Add( program_info );
            }
          }
        }
      }
      catch( Exception )
      {
        programs = null;
      }
      return programs;
    }

    /// <summary>
    /// Searches the searchable fields of all programs for the keyword and groups the matches by
    /// service id. Any exception ends the search quietly and returns whatever was gathered so far.
    /// </summary>
    public static Dictionary<long, MCPrograms> FindEpgData( string keyword, DateTime start_time, DateTime end_time, bool is_epg_short )
    {
      Dictionary<long, MCPrograms> results = new Dictionary<long, MCPrograms>();
      try
      {
        using( Programs programs = new Programs( MCDataBaseHelper.MCObjectStore ) )
        {
          foreach( Program program in programs.WithSearchableFieldsContaining( keyword ) )
          {
            List<ScheduleEntry> entries = program.ScheduleEntries.ToList();
            foreach( ScheduleEntry schedule_entry in entries )
            {
              // Uses an overlap test, not containment. An entry from 9:00 to 11:00 matches a 10:00
              // to 12:00 window because it starts before 12:00 and ends after 10:00.
              if( schedule_entry.StartTime < end_time && schedule_entry.EndTime > start_time )
              {
                MCProgram program_info = GetProgramInfo( schedule_entry, is_epg_short );
                if( program_info != null )
                {
                  if( ! results.ContainsKey( schedule_entry.Service.Id ) )
                  {
                    results[schedule_entry.Service.Id] = new MCPrograms();
                  }

                  results[schedule_entry.Service.Id].Add( program_info );
                }
              }
            }
          }
        }
      }
      catch( Exception ) 
      {
      }

      return results;
    }

    /// <summary>
    /// Looks up a schedule entry by stored id and always returns the full, non-short form. The
    /// result is null if the id is not found or the conversion fails.
    /// </summary>
    public static MCProgram GetProgramInfo( long schedule_id )
    {
      MCProgram program_info = null;

      ScheduleEntry schedule_entry = MCDataBaseHelper.GetStoredObject<ScheduleEntry>( schedule_id );
      if( schedule_entry != null )
      {
        program_info = GetProgramInfo( schedule_entry, false );
      }

      return program_info;
    }

    /// <summary>
    /// Any failure, including while copying fields, gives null rather than a partly filled program.
    /// </summary>
    public static MCProgram GetProgramInfo( ScheduleEntry entry, bool is_epg_short )
    {
      MCProgram program_info = null;
      try
      {
        program_info = FillProgramInfoFields( entry, entry.Program, is_epg_short );
        if( entry.ProgramContent != null )
        {
          Recordings recordings = entry.ProgramContent.Recordings;

          if( recordings != null )
          {
            // IsRecord is set when any untagged recording has an unfinished request that will
            // record and is recording, partial or scheduled.
            foreach( Recording recording in recordings.HavingNoTags() )
            {
              if( ! recording.Request.Complete && recording.RequestedProgram.WillRecord )
              {
                if( recording.State == RecordingState.Recording ||
                    recording.State == RecordingState.Partial ||
                    recording.State == RecordingState.Scheduled )
                {
                  program_info.IsRecord = true;
                }
              }
            }
          }

          // IsRepeatRecord is set when any requested program belongs to an unfinished recurring
          // request.
          List<RequestedProgram> repeat_recordings = entry.ProgramContent.RequestedPrograms.ToList();
          foreach( RequestedProgram record in repeat_recordings )
          {
            if( ! record.Request.Complete && record.Request.IsRecurring )
            {
              program_info.IsRepeatRecord = true;
            }
          }
        }
      }
      catch( Exception )
      {
        program_info = null;
      }

      return program_info;
    }

    /// <summary>
    /// Genre flags come from the Program, while HDTV, premiere and repeat flags come from the
    /// ScheduleEntry. The short form stops after these flags and skips descriptions, credits,
    /// keywords, image, numbers and rating.
    /// </summary>
    public static MCProgram FillProgramInfoFields( ScheduleEntry entry, Program program, bool is_epg_short )
    {
      MCProgram program_fields_object = new MCProgram();
      program_fields_object.ID = entry.Id.ToString();
      // Converted back to seconds since 1970, the same form that UpdateDVBLinkService reads from
      // incoming programs.
      program_fields_object.StartTime = global::DVBLink.Common.Utils.DateTimeToCTime( entry.StartTime );
      program_fields_object.Duration = (int)entry.Duration.TotalSeconds;
      program_fields_object.Title = program.Title;
      program_fields_object.IsSeries = program.IsSeries;
      program_fields_object.IsAction = program.IsAction;
      program_fields_object.IsAdult = program.HasAdult;
      program_fields_object.IsComedy = program.IsComedy;
      program_fields_object.IsDocumentary = program.IsDocumentary;
      program_fields_object.IsDrama = program.IsDrama;
      program_fields_object.IsEducational = program.IsEducational;
      program_fields_object.IsHorror = program.IsHorror;
      program_fields_object.IsKids = program.IsKids;
      program_fields_object.IsMovie = program.IsMovie;
      program_fields_object.IsMusic = program.IsMusic;
      program_fields_object.IsNews = program.IsNews;
      program_fields_object.IsReality = program.IsReality;
      program_fields_object.IsRomance = program.IsRomance;
      program_fields_object.IsSerial = program.IsSerial;
      program_fields_object.IsScifi = program.IsScienceFiction;
      program_fields_object.IsSoap = program.IsSoap;
      program_fields_object.IsSpecial = program.IsSpecial;
      program_fields_object.IsSports = program.IsSports;
      program_fields_object.IsThriller = program.IsThriller;
      program_fields_object.IsHdtv = entry.IsHdtv;
      program_fields_object.IsPremiere = entry.IsPremiere;
      program_fields_object.IsRepeat = entry.IsRepeat;
      
      if( ! is_epg_short )
      {
        program_fields_object.ShortDesc = program.Description;
        program_fields_object.Subname = program.EpisodeTitle;
        program_fields_object.Actors = program.Actors;
        program_fields_object.Directors = program.Directors;
        program_fields_object.Guests = program.GuestActors;
        program_fields_object.Producers = program.Producers;
        program_fields_object.Writers = program.Writers;
        foreach( Keyword key in program.Keywords )
        {
          // Keywords are joined with "/", the same separator SetProgramFields splits on. The
          // trailing separator is then trimmed, so "a" and "b" become "a/b".
          program_fields_object.Keywords = program_fields_object.Keywords + key.Word + "/";
        }
        program_fields_object.Keywords = program_fields_object.Keywords.TrimEnd( new char[] { '/' } );
        program_fields_object.Language = program.Language;
        if( program.GuideImage != null )
        {
          program_fields_object.Image = program.GuideImage.ImageUrl;
        }
        program_fields_object.Year = program.Year;
        program_fields_object.EpisodeNum = program.EpisodeNumber;
        program_fields_object.SeasonNum = program.SeasonNumber;
        // HalfStars is copied as stored, on the MAX_HALF_STARS scale. It is not scaled back to the
        // source's maximum.
        program_fields_object.StarsNum = program.HalfStars;      
      }

      return program_fields_object;
    }

    /// <summary>
    /// Clears every UId that points at each entry's program, so a later GetProgramUId lookup for
    /// that program finds no target and CreateScheduleEntry builds a fresh one.
    /// </summary>
    private static void CleanupDVBLinkService( 
      Service channel_service, 
      List<ScheduleEntry> entries )
    {
      foreach( ScheduleEntry entry in entries )
      {
        List<UId> program_uids = entry.Program.UIds.ToList();
        foreach( UId uid in program_uids )
        {
          uid.Target = null;
          uid.Update();
        }

        // The entry is detached from its service and program and unlocked inside a single Update.
        entry.Update( delegate()
        {   
          entry.Service = null;
          entry.Program = null;
          entry.Unlock();
        } );
      }
      channel_service.Update();
    }

    /// <summary>
    /// Does nothing when the UId for this service, EPG id and start time already targets a program.
    /// Returns false when any step throws.
    /// </summary>
    private static bool CreateScheduleEntry( Service service, MCProgram program_item, string epg_id )
    {
      bool result = true;

      try
      {
        // The key is made from the service id, the EPG id and the epoch start time, so the same
        // program at the same start maps to the same UId.
        UId uid = MCDataBaseHelper.GetProgramUId( service.Id, epg_id, program_item.StartTime.ToString() );
        if( uid.Target == null )
        {
          using( Programs programs = new Programs( MCDataBaseHelper.MCObjectStore ) )
          {
            Program program = new Program();
            // The program is added to the store before UpdateProgram writes and saves its fields,
            // and before the UId and the new entry refer to it.
            programs.Add( program );

            UpdateProgram( program, program_item );
            uid.Target = program;
            uid.Update();

            using( ScheduleEntries schedule_entries = new ScheduleEntries( MCDataBaseHelper.MCObjectStore ) )
            {
              DateTime start_time = new DateTime( 1970, 1, 1 ).Add( TimeSpan.FromSeconds( program_item.StartTime ) );
              DateTime end_time = start_time.AddSeconds( program_item.Duration );

              // Entries are kept in UTC, as the overlap lookup, the cutoff and the EPG search read
              // them.
              ScheduleEntry entry = new ScheduleEntry( program, service, start_time, end_time - start_time, 1, 3 );
              schedule_entries.Add( entry );
              SetScheduleEntryFields( entry, program_item );
              entry.Update();
            }
          }
        }
      }
      catch( Exception )
      {
        result = false;
      }

      return result;
    }

    /// <summary>
    /// Returns true only when a program already exists for this key and the duration of its first
    /// schedule entry equals the incoming duration in seconds. Any exception counts as false, which
    /// makes the caller replace the entry.
    /// </summary>
    private static bool UpdateScheduleEntry( Service service, MCProgram program_item, string epg_id )
    {
      bool result = false;

      try
      {
        UId uid = MCDataBaseHelper.GetProgramUId( service.Id, epg_id, program_item.StartTime.ToString() );
        if( uid.Target != null )
        {
          Program program = uid.Target as Program;

          if( program_item.Duration == program.ScheduleEntries.First.Duration.TotalSeconds )
          {
            UpdateProgram( program, program_item );

            result = true;
          }
        }
      }
      catch
      {
        result = false;
      }

      return result;
    }

    /// <summary>
    /// Programs not flagged as movies are linked to a series found or created by their title and
    /// marked as series. The fields are then set and the program saved.
    /// </summary>
    private static void UpdateProgram( Program program, MCProgram program_info )
    {
      if( ! program_info.IsMovie )
      {
        using( SeriesInfos series_infos = new SeriesInfos( MCDataBaseHelper.MCObjectStore ) )
        {
          SeriesInfo series = series_infos.FindOrCreateSeriesInfo( program_info.Title , true);
          program.Series = series;
          program.IsSeries = true;
        }
      }
      SetProgramFields( program, program_info );
      program.Update();
    }
    
    /// <summary>
    /// Copies the MCProgram fields onto the stored Program. For each credit kind, new role objects
    /// are made only when the incoming string differs from the stored one.
    /// </summary>
    private static void SetProgramFields( Program program, MCProgram program_item )
    {
      program.Title = program_item.Title;
      program.Description = program_item.ShortDesc;
      program.EpisodeTitle = program_item.Subname;
      bool new_actors = program.Actors != program_item.Actors;
      program.Actors = program_item.Actors;
      // Names are separated by "/". Empty pieces are skipped and each name is trimmed before
      // FindOrCreate, so " A / B " yields two people. Role objects are added only when the names
      // differ from those the program holds, so repeating an update does not duplicate them.
      string[] actors = program_item.Actors.Split( new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries );
      if( new_actors && actors.Length > 0 )
      {
        foreach( string actor_name in actors )
        {
          using( People people = new People( MCDataBaseHelper.MCObjectStore ) )
          {
            Person person = people.FindOrCreate( actor_name.Trim() );

            ActorRole actor_role = new ActorRole();
            MCDataBaseHelper.MCObjectStore.Add( actor_role );
            actor_role.Person = person;
            actor_role.Program = program;
            actor_role.Update();
          }
        }
      }
      // Directors, guests, producers and writers follow the same rule as actors: split on "/",
      // trim each name, and add roles only when the string changed.
      bool new_directors = program.Directors != program_item.Directors;
      program.Directors = program_item.Directors;
      {
        string[] directors = program_item.Directors.Split( new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries );
        if( new_directors && directors.Length > 0 )
        {
          foreach( string director_name in directors )
          {
            using( People people = new People( MCDataBaseHelper.MCObjectStore ) )
            {
              Person person = people.FindOrCreate( director_name.Trim() );

              DirectorRole director_role = new DirectorRole();
              MCDataBaseHelper.MCObjectStore.Add( director_role );
              director_role.Person = person;
              director_role.Program = program;
              director_role.Update();
            }
          }
        }
        bool new_guests = program.GuestActors != program_item.Guests;
        program.GuestActors = program_item.Guests;
        {
          string[] guests = program_item.Guests.Split( new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries );
          if( new_guests && guests.Length > 0 )
          {
            foreach( string guest_name in guests )
            {
              using( People people = new People( MCDataBaseHelper.MCObjectStore ) )
              {
                Person person = people.FindOrCreate( guest_name.Trim() );

                GuestActorRole guest_role = new GuestActorRole();
                MCDataBaseHelper.MCObjectStore.Add( guest_role );
                guest_role.Person = person;
                guest_role.Program = program;
                guest_role.Update();
              }
            }
          }
          bool new_producers = program.Producers != program_item.Producers;
          program.Producers = program_item.Producers;
          {
            string[] producers = program_item.Producers.Split( new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries );
            if( new_producers && producers.Length > 0 )
            {
              foreach( string producer_name in producers )
              {
                using( People people = new People( MCDataBaseHelper.MCObjectStore ) )
                {
                  Person person = people.FindOrCreate( producer_name.Trim() );

                  ProducerRole producer_role = new ProducerRole();
                  MCDataBaseHelper.MCObjectStore.Add( producer_role );
                  producer_role.Person = person;
                  producer_role.Program = program;
                  producer_role.Update();
                }
              }
            }            
            bool new_writers = program.Writers != program_item.Writers;
            program.Writers = program_item.Writers;
            {
              string[] writers = program_item.Writers.Split( new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries );
              if( new_writers && writers.Length > 0 )
              {
                foreach( string writer_name in writers )
                {
                  using( People people = new People( MCDataBaseHelper.MCObjectStore ) )
                  {
                    Person person = people.FindOrCreate( writer_name.Trim() );

                    WriterRole writer_role = new WriterRole();
                    MCDataBaseHelper.MCObjectStore.Add( writer_role );
                    writer_role.Person = person;
                    writer_role.Program = program;
                    writer_role.Update();
                  }
                }
              }
              {
                // Keywords are not trimmed. Each is found or created and added only if the program
                // lacks it, and keywords already on the program are never removed.
                string[] keywords = program_item.Keywords.Split( new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries );
                {
                  if( keywords.Length > 0 )
                  {
                    using( Keywords keys = new Keywords( MCDataBaseHelper.MCObjectStore ) )
                    {
                      foreach( string key_word in keywords )
                      {
                        Keyword word = keys.FindOrCreate( key_word );
                        if( ! program.Keywords.Contains( word ) )
                        {
                          program.Keywords.Add( word );
                        }
                      }
                    }
                  }
                  program.Language = program_item.Language;
                  // A new guide image is created only when an image URL is present and differs from
                  // the program's. Otherwise any existing image is kept.
                  if( ! string.IsNullOrEmpty( program_item.Image ) && ( program.GuideImage == null || program.GuideImage.ImageUrl != program_item.Image ) )
                  {
                    program.GuideImage = new GuideImage();
                    program.GuideImage.ImageUrl = program_item.Image;
                    MCDataBaseHelper.MCObjectStore.Add( program.GuideImage );
                  }
                  program.Year = program_item.Year;
                  program.EpisodeNumber = program_item.EpisodeNum;
                  program.SeasonNumber = program_item.SeasonNum;           
                  // A maximum of 0 leaves HalfStars unchanged and avoids dividing by zero.
                  // Otherwise the rating is rescaled to 8 half stars, so 3 of 4 gives a ratio of 2
                  // and 6 half stars, and 7 of 10 gives 5.6, rounded to 6.
                  if( program_item.StarsMaxNum != 0 )
                  {
                    double ratio = (double)MAX_HALF_STARS / program_item.StarsMaxNum;
                    program.HalfStars = (int)Math.Round( program_item.StarsNum * ratio);
                  }
                  {
                    if( program_item.IsRepeat )
                    {
                      // The epoch start is converted to local time, and the original airdate is
                      // set eight days before it. For example, a repeat starting on the 20th gets
                      // the 12th.
                      DateTime utc_time = new DateTime( 1970, 1, 1 ).Add( TimeSpan.FromSeconds( program_item.StartTime ) );
                      DateTime start_time = TimeZone.CurrentTimeZone.ToLocalTime( utc_time );

                      program.OriginalAirdate = start_time.Subtract( new TimeSpan( 8, 0, 0, 0 ) );
                    }
                    program.IsAction = program_item.IsAction;
                    program.HasAdult = program_item.IsAdult;
                    program.IsComedy = program_item.IsComedy;
                    program.IsDocumentary = program_item.IsDocumentary;
                    program.IsDrama = program_item.IsDrama;
                    program.IsEducational = program_item.IsEducational;
                    program.IsHorror = program_item.IsHorror;
                    program.IsKids = program_item.IsKids;
                    program.IsMovie = program_item.IsMovie;
                    program.IsMusic = program_item.IsMusic;
                    program.IsNews = program_item.IsNews;
                    program.IsReality = program_item.IsReality;
                    program.IsRomance = program_item.IsRomance;
                    program.IsSerial = program_item.IsSerial;
                    program.IsScienceFiction = program_item.IsScifi;
                    program.IsSoap = program_item.IsSoap;
                    program.IsSpecial = program_item.IsSpecial;
                    program.IsSports = program_item.IsSports;
                    program.IsThriller = program_item.IsThriller;
                  }
                }
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Copies the flags kept per airing rather than per program onto the schedule entry. The caller
    /// saves the entry.
    /// </summary>
    private static void SetScheduleEntryFields( ScheduleEntry entry, MCProgram program_item )
    {
      entry.IsHdtv = program_item.IsHdtv;
      entry.IsRepeatFlag = program_item.IsRepeat;
      entry.IsPremiere = program_item.IsPremiere;
    }
  }
}
