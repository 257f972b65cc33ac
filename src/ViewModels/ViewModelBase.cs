/*
 * Shared base giving view models property change notification.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace SynapseMediaEncoder.App.ViewModels;

public abstract class ViewModelBase : ObservableObject
{
}
