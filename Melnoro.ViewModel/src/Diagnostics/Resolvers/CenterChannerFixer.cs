/*
 * Offers one fix, and only for NoChannels problems. After the user confirms, the fix creates a
 * main channel on the problem's controller and asks the view, through the messenger, to focus on
 * the new channel object. The fix delegate returns true only when the channel is created. It
 * returns false when the user declines, the controller is not found, or creation yields null.
 */
using System;
using System.Collections.Generic;
using GalaSoft.MvvmLight.Messaging;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Channels;
using Melnoro.Model.Services.Diagnostics;
using Melnoro.Strings.Properties;
using Melnoro.ViewModel.Messages;
using Melnoro.ViewModel.Utils;

namespace Melnoro.ViewModel.Diagnostics.Resolvers
{
    class CenterChannerFixer : IProblemResolver
    {
        private readonly Workspace _workspace;
        private readonly IMessenger _messenger;

        public CenterChannerFixer(Workspace workspace, IMessenger messenger)
        {
            _workspace = workspace;
            _messenger = messenger;
        }

        public IEnumerable<Fix> FixesFor(Problem problem)
        {
            if (problem.Type == ProblemType.NoChannels)
                yield return new Fix(Resources.FixAddChannel, AddChannelFix);
        }

        private bool AddChannelFix(Problem problem)
        {
            // Yes is the default answer. Any other answer aborts before anything is changed.
            var result = DialogServiceExtentions.MessageBox(Strings.Properties.Resources.FixAddChannelConfirmationMsg, global::Common.Strings.Properties.Resources.Confirmation, System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question, System.Windows.MessageBoxResult.Yes);
            if (result != System.Windows.MessageBoxResult.Yes)
                return false;

            // Maps the problem's controller object to its workspace controller. If the workspace
            // does not know it, nothing is created.
            var controller = _workspace.ControllerByObject(problem.Controller);
            if (controller == null)
                return false;

            var channelObj = controller.Channels.CreateChannelMain(Melnoro.IKPBasis.KP.ProtocolChannelQnx.TCP118, -1);
            if (channelObj == null)
                return false;

            // The message pairs the original problem with the new channel's object, so the focus
            // moves to the created channel.
            _messenger.Send(new FocusOnProblemMessage(problem, channelObj.Object));
            return true;
        }
    }
}
