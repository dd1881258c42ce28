/*
 * Assigns section numbers to a controller's channels. SortChannelsKP classifies each channel as
 * main center, reserve center, radio watch or subblocks, keeps each center's current section, and
 * puts the newly added channel in a separate pending set. SortChannels packs them all into eight
 * slots, and SortChannelsKP then writes the slot numbers back to NumberSection. Main centers are
 * placed before reserve ones, then one subblocks channel and one radio watch channel take the
 * lowest free slots.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Melnoro.IKPBasis;

namespace Melnoro.Model.KP.Channels
{
  /// <summary>
  /// Логика обработки каналов
  /// </summary>
  public static class ChannelLogic
  {
    /// <summary>
    /// Section tags stored for radio watch and subblocks channels; SortChannels does not read them,
    /// since it places these kinds by searching for a free slot.
    /// </summary>
    private const int TypeRch = -3;
    private const int TypeSubblock = -2;
    /// <summary>
    /// Number of section slots; channels that get no slot are numbered from 8 upward.
    /// </summary>
    private const int MaxChannelAnalyse = 8;

    public static void SortChannelsKP( this Controller kp, ChannelKP newChannel = null )
    {
      var newChannels = new Dictionary<object, KP_Channel>();
      // The new channel has no section yet, so it goes only to the pending set and is skipped when
      // the existing channels are collected.
      if ( newChannel != null )
      {
        var pu = newChannel as ChannelPU;
        if ( pu != null )
        {
          newChannels[newChannel] = pu.IsReserve ? KP_Channel.ChannelReserve : KP_Channel.ChannelMain;
        }
        else if ( newChannel is ChannelRCH )
        {
          newChannels[newChannel] = KP_Channel.RadioWatch;
        }
        else if ( newChannel is ChannelSubblocs )
        {
          newChannels[newChannel] = KP_Channel.Subbloks;
        }
      }

      var channels = new Dictionary<object, Tuple<int, KP_Channel>>();

      var centers = kp.Channels.ChannelsTotal.ToArray();
      foreach ( var channel in centers )
      {
        if ( channel == newChannel )
          continue;
        var pu = channel as ChannelPU;
        if ( pu != null )
        {
          channels[channel] = new Tuple<int, KP_Channel>( pu.NumberSection,
            pu.IsReserve ? KP_Channel.ChannelReserve : KP_Channel.ChannelMain );
        }
        else if ( channel is ChannelRCH )
        {
          channels[channel] = new Tuple<int, KP_Channel>( TypeRch, KP_Channel.RadioWatch );
        }
        else if ( channel is ChannelSubblocs )
        {
          channels[channel] = new Tuple<int, KP_Channel>( TypeSubblock, KP_Channel.Subbloks );
        }
      }

      foreach ( var channel in SortChannels( channels, newChannels ) )
      {
        // Keys are matched by reference, so a result key absent from ChannelsTotal is not written
        // back.
        var ch = centers.FirstOrDefault( c => c == channel.Key );
        if ( ch != null )
        {
          ch.NumberSection = channel.Value;
        }
      }
    }


    public static Dictionary<object, int> SortChannels( Dictionary<object, Tuple<int, KP_Channel>> channels,
      Dictionary<object, KP_Channel> newChannels )
    {
      var map = new KP_Channel[MaxChannelAnalyse];
      var mapSection = new object[MaxChannelAnalyse];

      foreach ( var channel in channels )
      {
        if ( channel.Value.Item2 == KP_Channel.ChannelMain )
        {
          var num = channel.Value.Item1;
          // A main center whose section is out of range or already taken is moved to the pending
          // set, which changes the caller's dictionary, and gets a new section later. For example,
          // if two mains are both at section 0, the first one enumerated keeps 0 and the second
          // gets the lowest free slot.
          if ( num < 0 || num >= MaxChannelAnalyse || mapSection[num] != null )
          {
            newChannels[channel.Key] = channel.Value.Item2;
          }
          else
          {
            map[num] = KP_Channel.ChannelMain;
            mapSection[num] = channel.Key;
          }
        }
      }
      foreach ( var channel in channels )
      {
        if ( channel.Value.Item2 == KP_Channel.ChannelReserve )
        {
          var num = channel.Value.Item1;
          if ( num < 0 || num >= MaxChannelAnalyse || mapSection[num] != null )
          {
            newChannels[channel.Key] = channel.Value.Item2;
          }
          else
          {
            map[num] = KP_Channel.ChannelReserve;
            mapSection[num] = channel.Key;
          }
        }
      }

      // Pending main centers fill the lowest free slots before pending reserves; when no slot is
      // left the loop stops, and the remaining channels get no slot here.
      foreach ( var channel in newChannels )
      {
        if ( channel.Value == KP_Channel.ChannelMain )
        {
          var newSection = FindFreeSection( mapSection );
          if ( newSection < 0 )
            break;
          map[newSection] = KP_Channel.ChannelMain;
          mapSection[newSection] = channel.Key;
        }
      }

      foreach ( var channel in newChannels )
      {
        if ( channel.Value == KP_Channel.ChannelReserve )
        {
          var newSection = FindFreeSection( mapSection );
          if ( newSection < 0 )
            break;
          map[newSection] = KP_Channel.ChannelReserve;
          mapSection[newSection] = channel.Key;
        }
      }

      // Only the first subblocks channel gets a slot, with existing channels taken before pending
      // ones; any other existing subblocks fall into the overflow numbering below.
      var subblocks = channels.Where( ch => ch.Value.Item2 == KP_Channel.Subbloks ).Select( ch => ch.Key )
        .Concat( newChannels.Where( ch => ch.Value == KP_Channel.Subbloks ).Select( ch => ch.Key ) );
      if ( subblocks.Any() )
      {
        var newSection = FindFreeSection( mapSection );
        if ( newSection >= 0 )
        {
          map[newSection] = KP_Channel.Subbloks;
          mapSection[newSection] = subblocks.First();
        }
      }

      var radiowatches = channels.Where( ch => ch.Value.Item2 == KP_Channel.RadioWatch ).Select( ch => ch.Key )
        .Concat( newChannels.Where( ch => ch.Value == KP_Channel.RadioWatch ).Select( ch => ch.Key ) );
      if ( radiowatches.Any() )
      {
        var newSection = FindFreeSection( mapSection );
        if ( newSection >= 0 )
        {
          map[newSection] = KP_Channel.RadioWatch;
          mapSection[newSection] = radiowatches.First();
        }
      }


      var result = new Dictionary<object, int>();
      for ( var ii = 0; ii < MaxChannelAnalyse; ii++ )
      {
        if ( mapSection[ii] != null )
        {
          result[mapSection[ii]] = ii;
        }
      }

      // Existing channels left without a slot are numbered 8, 9, … in enumeration order; channels
      // that are only in the pending set and have no slot get no entry at all.
      var idxSection = MaxChannelAnalyse;
      foreach ( var channel in channels )
      {
        if ( !mapSection.Contains( channel.Key ) )
        {
          result[channel.Key] = idxSection++;
        }
      }
      return result;
    }

    /// <summary>
    /// Returns the lowest empty slot index, or -1 when all eight slots are taken.
    /// </summary>
    private static int FindFreeSection( object[] map )
    {
      for ( var ii = 0; ii < MaxChannelAnalyse; ii++ )
      {
        if ( map[ii] == null )
          return ii;
      }
      return -1;
    }
  }
}
