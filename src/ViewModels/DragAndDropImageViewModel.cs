/*
 * Exposes a command that takes an image string and publishes it through Prism's event aggregator
 * as an avatar-generation request, so subscribers react without referencing this view model.
 */
using ElraVio.Vcp.Events;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;

namespace ElraVio.Vcp.ViewModels {
    public class DragAndDropImageViewModel : BindableBase{
        private readonly IEventAggregator _ea;
        public DelegateCommand<string> GenerateFromImageCommand { get; set; }

        public DragAndDropImageViewModel(IEventAggregator ea) {
            _ea = ea;
            GenerateFromImageCommand = new DelegateCommand<string>(GenerateFromImage);
        }

        private void GenerateFromImage(string img)
        {
            // The string is passed on unchecked, so subscribers must handle null or empty values.
            _ea.GetEvent<AvatarGenerationRequestedEvent>().Publish(img);
        }
    }
}
