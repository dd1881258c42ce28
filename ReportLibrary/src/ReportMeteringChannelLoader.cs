/*
 * Builds the channel tree shown for reports and turns the user's choices in it into
 * ChannelDescription lists. GetAllChannels collects every object related to the dictionary's meter
 * types and splits them into groups and measurement channels. Each group gets a
 * ReportChannelProfile whose Types are the channels sharing one of its tags, and groups that get
 * no channels are left out. The Convert methods then walk these profiles and emit one description
 * per wanted value, Indication or ConsumptionWithK. The static Dictionary property is shared state
 * used by the parameterless overload and by the two-argument AddMeterChannels.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using Grid;
using Measures = Grid.Measures;

namespace ReportLibrary
{
    public static class ReportMeteringChannelLoader
    {
        /// <summary>
        /// Null means no override: the getter then falls back to
        /// ReportStorage.ReportAddressSpace.Dictionary, and assigning null restores that fallback.
        /// </summary>
        private static IDictionary _dictionary = null;

        public static IDictionary Dictionary
        {
            get { return _dictionary ?? ReportStorage.ReportAddressSpace.Dictionary;}
            set { _dictionary = value; }
        }

        public static ObservableCollection<ReportChannelProfile> GetAllChannels()
        {
            return GetAllChannels(Dictionary.AllMeterTypes().ToArray());
        }

        /// <summary>
        /// Этот метод грузит все возможные потребленияя и показания для счетчиков и групп -
        /// используется для подгрузки информации о балансе и отчетах системы
        /// </summary>
        /// <param name="sourcePhys"></param>
        /// <returns></returns>
        public static ObservableCollection<ReportChannelProfile> GetAllChannels(IEnumerable<IObjectDefinition> sourcePhys)
        {
            // An empty source returns null, not an empty collection, so callers must check for
            // null.
            if (!sourcePhys.Any()) return null;

            // Each meter type's relations point to objects, and Distinct drops objects reached
            // from more than one type, so each group or channel is handled once.
            var devices = sourcePhys.SelectMany(d => d.Relations.Select(r => r.Object)).Distinct().ToList();

            // groups and meters are deferred queries over the devices list, so meters is filtered
            // again for every group the loop visits.
            var groups = devices.Where(o => !o.IsMeasurmentChannel());

            var meters = devices.Where(o => o.IsMeasurmentChannel());


            //Создаем структуру групп
            var allMetering = new ObservableCollection<ReportChannelProfile>();


            foreach (var g in groups)
            {
                ReportChannelProfile profile = new ReportChannelProfile(g);
                // This overload matches channels through the static Dictionary property, not
                // through a dictionary argument.
                profile.Types = AddMeterChannels(profile, meters);
                if (profile.Types != null && profile.Types.Count != 0)
                    allMetering.Add(profile);
            }

            return allMetering;

        }

        /// <summary>
        /// Этот метод грузит все возможные потребленияя и показания для счетчиков и групп group_virtual,group_distrib,meter_abstract
        /// используется для подгрузки информации о балансе и отчетах системе
        /// </summary>
        /// <param name="sourcePhys"></param>
        /// <returns></returns>
        public static ObservableCollection<ReportChannelProfile> GetAllChannels(IDictionary dictionary)
        {
            // Unlike the other overload, this one reads meter types from the given dictionary and
            // treats only objects tagged Group_FM or Group_Virtual as groups.
            var sourcePhys = dictionary.AllMeterTypes().ToArray();
            if (!sourcePhys.Any()) return null;

            var devices = sourcePhys.SelectMany(d => d.Relations.Select(r => r.Object)).Distinct().ToList();

            var groups = devices.Where(o => !o.IsMeasurmentChannel() && (o.CheckTag(TagDic.Group_FM) || o.CheckTag(TagDic.Group_Virtual)));

            var meters = devices.Where(o => o.IsMeasurmentChannel());


            //Создаем структуру групп
            var allMetering = new ObservableCollection<ReportChannelProfile>();


            foreach (var g in groups)
            {
                ReportChannelProfile profile = new ReportChannelProfile(g);
                profile.Types = AddMeterChannels(profile, meters, dictionary);
                if (profile.Types != null && profile.Types.Count != 0)
                    allMetering.Add(profile);
            }

            return allMetering;

        }

        /// <summary>
        /// Добавляет колонки для отображения на основе счетчиков
        /// </summary>
        /// <param name="profile"></param>
        /// <param name="channels"></param>
        /// <param name="dictionary"></param>
        /// <returns></returns>
        private static ObservableCollection<ReportMeteringType> AddMeterChannels(ReportChannelProfile profile, IEnumerable<IObjectDefinition> channels, IDictionary dictionary)
        {
            var profileChannels = new ObservableCollection<ReportMeteringType>();

            foreach (var c in channels)
            {
                // The group object is looked up by the profile's ChannelDefinitionID. A channel
                // joins the profile when both carry the same one of the three tags Group_FM,
                // Group_Virtual or Meter_Abstract.
                var profileObject = dictionary.GetObjectByID(profile.ChannelDefinitionID);
                if ((profileObject.CheckTag(TagDic.Group_FM) && c.CheckTag(TagDic.Group_FM))
                    ||
                    (profileObject.CheckTag(TagDic.Group_Virtual) && c.CheckTag(TagDic.Group_Virtual))
                    ||
                    (profileObject.CheckTag(TagDic.Meter_Abstract) && c.CheckTag(TagDic.Meter_Abstract))
                    )
                {
                    profileChannels.Add(new ReportMeteringType(c, profile));
                }
            }

            return profileChannels;
        }

        private static ObservableCollection<ReportMeteringType> AddMeterChannels(ReportChannelProfile profile, IEnumerable<IObjectDefinition> channels)
        {
            var profileChannels = new ObservableCollection<ReportMeteringType>();
            var profileObject=Dictionary.GetObjectByID(profile.ChannelDefinitionID);

            foreach (var c in channels)
            {
                // A channel is accepted if it shares any of Group_FM, Meter_Abstract or
                // Group_Virtual with the group object; for example, a Group_Virtual group takes a
                // Group_Virtual channel but not a Group_FM one.
                bool add=profileObject.CheckTag(TagDic.Group_FM) && c.CheckTag(TagDic.Group_FM);
                add |= profileObject.CheckTag(TagDic.Meter_Abstract) && c.CheckTag(TagDic.Meter_Abstract);
               add |=profileObject.CheckTag(TagDic.Group_Virtual) && c.CheckTag(TagDic.Group_Virtual);

                //отдельный счетчик может иметь только ПОКАЗАНИЯ
               if (profileObject.CheckTag(TagDic.Meter_Abstract) && c.CheckTag(TagDic.Consumption))
                {
                    // Under a Meter_Abstract group, Consumption-tagged channels are dropped even
                    // when a shared tag has already set add.
                    continue;
                }
                else
               if (add)
               {
                   profileChannels.Add(new ReportMeteringType(c, profile));
               }
            }

            return profileChannels;
        }

        /// <summary>Convert checked elements to channel description
        /// </summary>
        /// <param name="channels">profiles </param>
        /// <returns></returns>
        public static ObservableCollection<ChannelDescription> ConvertCheckedToChannelDescriptions(
            ObservableCollection<ReportChannelProfile> channels)
        {
            var descr = new ObservableCollection<ChannelDescription>();
            foreach (var p in channels)
            {
                // A type checked for both indication and consumption yields two descriptions, in
                // that order. A type with neither flag yields none.
                foreach (var type in p.Types.Where(type => type.IsChecked || type.IsConsumptionChecked))
                {
                    if (type.IsChecked)
                        descr.Add(new ChannelDescription((Measures.Type)type.DefId, type.ChannelDefinitionID.PluginIntervalType(), Measures.ValueInterpretation.Indication));
                    
                    if(type.IsConsumptionChecked)
                        descr.Add(new ChannelDescription((Measures.Type)type.DefId, type.ChannelDefinitionID.PluginIntervalType(), Measures.ValueInterpretation.ConsumptionWithK));
                }
            }
            return descr;
        }

        public static ObservableCollection<ChannelDescription> ConvertAllVisibleToChannelDescriptions(
           ObservableCollection<ReportChannelProfile> channels)
        {
            var descr = new ObservableCollection<ChannelDescription>();
            foreach (var c in channels)
            {
                foreach (var type in c.Types)
                {
                    // Uses the display flags instead of the checked flags, so this lists every
                    // column currently shown.
                    if (type.IsIndicationShowed)
                        descr.Add(new ChannelDescription((Measures.Type)type.DefId, type.ChannelDefinitionID.PluginIntervalType(), Measures.ValueInterpretation.Indication));

                    if (type.IsConsumptionShowed)
                        descr.Add(new ChannelDescription((Measures.Type)type.DefId, type.ChannelDefinitionID.PluginIntervalType(), Measures.ValueInterpretation.ConsumptionWithK));
                }
            }

            return descr;
        }

        public static ObservableCollection<ChannelDescription> ConvertAllToChannelDescriptions(
           IEnumerable<ReportChannelProfile> channels)
        {
            var descr = new ObservableCollection<ChannelDescription>();
            foreach (var c in channels)
            {
                foreach (var type in c.Types)
                {
                    // Every type gets an Indication entry regardless of flags. Only types with
                    // IsHaveConsumption add a second ConsumptionWithK entry.
                    descr.Add(new ChannelDescription((Measures.Type)type.DefId, type.ChannelDefinitionID.PluginIntervalType(), Measures.ValueInterpretation.Indication));
                    if (type.IsHaveConsumption)
                    {
                        descr.Add(new ChannelDescription((Measures.Type)type.DefId, type.ChannelDefinitionID.PluginIntervalType(), Measures.ValueInterpretation.ConsumptionWithK));
                    }
                }
            }

            return descr;
        }

        /// <summary>
        /// Получает отмеченные - но если ничего отмечено не было - возвращает все
        /// </summary>
        /// <param name="channels"></param>
        /// <returns></returns>
        public static ObservableCollection<ChannelDescription> ConvertCheckedOrAllToChannelDescriptions(
            ObservableCollection<ReportChannelProfile> channels)
        {
            var descr = ConvertCheckedToChannelDescriptions(channels);
            // The fallback takes the visible columns from ConvertAllVisibleToChannelDescriptions,
            // not every type. If nothing is shown either, the result is still empty.
            if (descr.Count == 0)
            {
                descr = ConvertAllVisibleToChannelDescriptions(channels);
            }
            return descr;
        }

    }
    
}
