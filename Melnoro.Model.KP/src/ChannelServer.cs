/*
 * Models a channel server node in a workspace. It finds its agent-controller children by the
 * object they wrap and reports facts about its definition. For certain definitions it builds a
 * file checksum storage once and reuses it, and it hands removal of channel and device children to
 * its parent.
 */
using System;
using System.Linq;
using Grid;
using Grid.Logic;
using NLog;
using Melnoro.IKPBasis.Files;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.KP.Interfaces;
using Melnoro.Model.KP.Objects;
using Melnoro.Strings;
using Melnoro.Model.KP.Task.TM.Modules;

namespace Melnoro.Model.KP
{
    public class ChannelServer : Base
    {
        public ChannelServer(Workspace workspace, IObjectBase channel) : base(workspace, channel)
        {

        }

        public AgentController ControllerByObject(IObjectBase @object)
        {
            // Returns the first AgentController child whose object IsEqualController judges equal
            // to the given one, or null when none matches.
            return Children.OfType<AgentController>().FirstOrDefault(kp => ExtensionsInternal.IsEqualController(kp.Object, @object));
        }
        public bool IsDirect()
        {
            return Object.Definition.ID == 200017;
        }
        public bool HaveSettings()
        {
            // True when the definition declares at least one property.
            return Object.Definition.Properties.Any();
        }


        private KPFileChecksumStorage _fileServiceChecksumStorage;

        public KPFileChecksumStorage GetFileServiceChecksumStorage()
        {
            // Built on the first call and cached; for other definition IDs the field stays null,
            // so every call checks again and returns null.
            if (_fileServiceChecksumStorage == null)
            {
                if (Object.Definition.ID == 200018 ||
                    Object.Definition.ID == 200472)
                {
                    _fileServiceChecksumStorage = new KPFileChecksumStorage(KP_FN_QNX._30, @"/TM/melnoro -md5/TM/filesrv.ini");

                }
            }
            return _fileServiceChecksumStorage;
        }
        
        protected internal override void RemoveChild(Base model)
        {
            // ChannelKP and Device models are removed through the parent rather than this node's
            // own child list; all other models use the base removal.
            if (model is Channels.ChannelKP || model is Device)
            {
                Parent.RemoveChild(model);
            }
            else
                base.RemoveChild(model);
        }
    }
}
