/*
 * Maps view model types to dialog view types and shows the mapped view modally for a given view
 * model. Register must be called for a view model type before ShowDialog, which creates the view,
 * binds it to the view model and closes it when the view model raises CloseRequested.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Installer.MVVM.Common;

namespace Installer.Services.CustomDialogService
{
    public class CustomDialogService : ICustomDialogService
    {
        private readonly Window _owner;

        public CustomDialogService(Window owner)
        {
            _owner = owner;
            Mappings = new Dictionary<Type, Type>();
        }

        public IDictionary<Type, Type> Mappings { get; }

        public void Register<TViewModel, TView>() where TViewModel : ICustomDialogClose where TView : ICustomDialog
        {
            // Each view model type can be mapped once; a second Register for it throws.
            if (Mappings.ContainsKey(typeof(TViewModel)))
                throw new ArgumentException(string.Format("Type {0} is already mapped to type {1}", typeof(TViewModel), typeof(TView)));

            Mappings.Add(typeof(TViewModel), typeof(TView));
        }

        public bool? ShowDialog<TViewModel>(TViewModel viewModel) where TViewModel : ICustomDialogClose
        {
            // The lookup uses the static type TViewModel, so an unregistered type makes the
            // indexer throw; the view type needs a parameterless constructor.
            if (!(Activator.CreateInstance(Mappings[typeof(TViewModel)]) is ICustomDialog dialog)) return null;

            EventHandler<CustomDialogClosedEventArgs> closeRequestedHandler = null;

            closeRequestedHandler = (sender, e) =>
            {
                // The handler removes itself so the view model keeps no reference to this dialog
                // after the first close request.
                viewModel.CloseRequested -= closeRequestedHandler;

                // Setting DialogResult on a modal window closes it with that result; a null result
                // closes it without one.
                if (e.DialogResult != null)
                    dialog.DialogResult = e.DialogResult;
                else
                    dialog.Close();
            };

            if (!Equals(viewModel, default(TViewModel)))
            {
                viewModel.CloseRequested += closeRequestedHandler;

                dialog.DataContext = viewModel;
                dialog.Owner = _owner;

                // A visible owner puts the dialog at the owner's top-left corner; otherwise it
                // centers on the owner.
                if (_owner?.IsVisible == true)
                {
                    dialog.Top = _owner.Top;
                    dialog.Left = _owner.Left;
                }
                else
                    dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }

            return dialog.ShowDialog();
        }
    }
}
