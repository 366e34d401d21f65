/*
 * Backs one row of the resolution table. It holds a Resolution, exposes the enabled flag and
 * button captions the row binds to, and runs the row's Reset, Edit and Copy commands. Each command
 * changes the local Resolution first, then awaits a write through the parent page's
 * ResolutionReadWrite using the page's cancellation token. If that write throws, the command puts
 * the old values back and reports the reason. While a write runs, every row in the parent's
 * collection is disabled and the busy caption "......" replaces the button text.
 */
using System;
using System.Linq;
using System.Windows;
using CORIOmaster.ViewModels;
using CORIOmaster.Core.Device;
using CORIOdiscover.Views;
using CORIOmaster.Core.MVVM;
using CORIOmaster.ViewModels.Commanding;

namespace CORIOdiscover.ViewModels
{
    public class ResolutionViewModel : CMViewModelBase
    {
        private Resolution _resolution;
        /// <summary>
        /// Setting this raises a change notification. The commands below change fields of the
        /// existing object through Update rather than assigning a new one.
        /// </summary>
        public Resolution Resolution
        {
            get { return _resolution; }

            set
            {
                _resolution = value;

                OnPropertyChanged("Resolution");
            }
        }

        private ResolutionsPageViewModel _parent;
        /// <summary>
        /// This is the page that owns the row. The commands use its ResolutionViewModels,
        /// ReadingRes, _cts and Parent.Scaler.
        /// </summary>
        public ResolutionsPageViewModel Parent { get => _parent; set => _parent = value; }

        /// <summary>
        /// The resolution is assigned through the property, so its change notification fires once
        /// during construction.
        /// </summary>
        public ResolutionViewModel(ResolutionsPageViewModel parent, Resolution resolution)
        {
            Resolution = resolution;
            _parent = parent;
        }
        /// <summary>
        /// Starts true and is cleared on every row while any of the three commands is writing to
        /// the device.
        /// </summary>
        private bool _isEnable=true;
        /// <summary>
        /// These are the default captions. The commands put these exact strings back after a write,
        /// so changing one here means changing it in the commands as well.
        /// </summary>
        private string _editContent = "Edit";
        private string _copyContent = "Copy";
        private string _resetContent = "Reset";
        public bool IsEnable
        {
            get { return _isEnable; }
            set
            {
                _isEnable = value;
                OnPropertyChanged("IsEnable");
            }
        }

        public string EditContent
        {
            get { return _editContent; }
            set
            {
                _editContent = value;
                OnPropertyChanged("EditContent");
            }
        }

        public string CopyContent
        {
            get { return _copyContent; }
            set
            {
                _copyContent = value;
                OnPropertyChanged("CopyContent");
            }
        }
        public string ResetContent
        {
            get { return _resetContent; }
            set
            {
                _resetContent = value;
                OnPropertyChanged("ResetContent");
            }
        }

        /// <summary>
        /// Disables every row's buttons so only one device write runs at a time; the commands
        /// enable them again once the write has ended, whether or not it failed.
        /// </summary>
        private void SetAllButtonEnable(bool bEnable)
        {
            foreach (var item in _parent.ResolutionViewModels)
            {
                item.IsEnable = bEnable;
            }
        }
        /// <summary>
        /// Returns the first open window named ResolutionEditor, or the application's main window
        /// when none is open. Dialogs and error boxes use it as their owner, so they center over
        /// the editor and stay with it.
        /// </summary>
        private Window GetResolutionEditorParentWindow()
        {
            var window = System.Windows.Application.Current.MainWindow;
            foreach (var item in System.Windows.Application.Current.Windows)
            {
                if (item is Window && (item as Window).Name.Equals("ResolutionEditor"))
                {
                    window = item as Window;
                    break;
                }
            }
            return window;
        }

        /// <summary>
        /// Tells the user that the device did not take a change, and why.
        /// </summary>
        private void ShowWriteFailed(Exception ex)
        {
            // A CORIOUpdateException's own ErrorMessage is preferred over the generic exception
            // text.
            var reason = ex is CORIOUpdateException update ? update.ErrorMessage : ex.Message;
            MessageBox.Show(GetResolutionEditorParentWindow(), "The device did not take the change:\n\n" + reason, "Resolution not saved", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        #region Command handle

        /// <summary>
        /// Created once on first read. It runs DoDeleteCommand, which asks to reset the slot to
        /// default values.
        /// </summary>
        private RelayCommand _deleteCommand;
        public RelayCommand DeleteCommand
        {
            get
            {
                return _deleteCommand ?? (_deleteCommand = new RelayCommand(DoDeleteCommand, true));
            }
        }
        public async void DoDeleteCommand()
        {
            // result becomes true only when the user answers Yes; any other answer leaves
            // everything untouched.
            bool result = false;
            try
            {
                var mResult = MessageBox.Show("Resetting will clear the values for the Custom Resolution " + Resolution.Number.ToString() + "(" + Resolution.Name + ").\n\n" + "Reset the slot to default values? ", "Reset the Resolution", MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (mResult == MessageBoxResult.Yes)
                {
                    result = true;
                }

                // Only slot numbers of 1000 or more are reset and written, so for a lower number a
                // Yes answer does nothing.
                if (result && Resolution.Number >= 1000)
                {
                    // The local entry is reset before the device call, which sends its name; a
                    // failed write puts the values back.
                    Resolution resolutionNotReset = new Resolution(Resolution);
                    Resolution.ResetCustomResolution();

                    try
                    {
                        // The position in the device's list is taken before the write and used
                        // afterwards to choose the selected row.
                        var index = _parent.Parent.Scaler.Resolutions.IndexOf(Resolution);

                        SetAllButtonEnable(false);

                        // The busy caption shows on this row's Reset button until the write ends.
                        ResetContent = "......";

                        try
                        {
                            await _parent.ReadingRes.DoResetResolution(Resolution, _parent._cts.Token);
                        }
                        catch (Exception ex)
                        {
                            Resolution.Update(resolutionNotReset, 0);
                            // The error box opens after the values are restored and before the
                            // buttons are enabled again, so no row can start another write while
                            // it is open.
                            ShowWriteFailed(ex);
                        }

                        ResetContent = "Reset";

                        SetAllButtonEnable(true);

                        _parent.SelectedItem = _parent.ResolutionViewModels[index - 1];
                    }
                    catch (Exception) { /*Do nothing*/ }

                }
            }
            catch (Exception) { /*Do nothing*/ }
        }

        private RelayCommand _editCommand;
        public RelayCommand EditCommand
        {
            get
            {
                return _editCommand ?? (_editCommand = new RelayCommand(DoEditCommand, true));
            }
        }

        public async void DoEditCommand()
        {
            try
            {
                // Two copies are taken. The dialog edits resolutionToEdit, while resolutionNotEdit
                // keeps the previous values for the device call and for rollback. Resolution
                // itself is not touched until the dialog is accepted.
                Resolution resolutionToEdit = new Resolution(Resolution);

                Resolution resolutionNotEdit = new Resolution(Resolution);

                AddEditResolutionViewModel aerVM = new AddEditResolutionViewModel(_parent.Parent.Scaler, resolutionToEdit);
                Window resolutionEditorParent = GetResolutionEditorParentWindow();
                // The first argument is false here and true in DoCopyCommand. The row's own number
                // is passed in both number positions.
                AddEditResolutionView aerView = new AddEditResolutionView(false, this.Resolution.Number, this.Resolution.Number, this.Resolution.Name) { DataContext = aerVM };

                var w = new Window { Content = aerView, Title = "Edit Custom Resolution", Width = 1265, Height = 470, Owner = resolutionEditorParent, WindowStartupLocation = WindowStartupLocation.CenterOwner };
                bool? dialogResult = w.ShowDialog();
                // A dialog closed without a result (null) counts the same as Cancel.
                bool aerViewResult = dialogResult != null && (bool)dialogResult;
                if (aerViewResult == true)
                {
                    // The accepted values are copied into this row's Resolution before the number
                    // check. A slot below 1000 therefore changes locally but is never written to
                    // the device.
                    Resolution.Update(resolutionToEdit,0);

                    if (Resolution.Number >= 1000)
                    {
                        try
                        {
                            SetAllButtonEnable(false);

                            EditContent = "......";

                            try
                            {
                                await _parent.ReadingRes.DoUpdateResolution(Resolution, resolutionNotEdit,false,_parent._cts.Token);
                            }
                            catch (Exception ex)
                            {
                                // The device kept the values from before the edit
                                Resolution.Update(resolutionNotEdit, 0);
                                ShowWriteFailed(ex);
                            }

                            SetAllButtonEnable(true);

                            EditContent = "Edit";

                            var index = _parent.Parent.Scaler.Resolutions.IndexOf(Resolution);
                            _parent.SelectedItem =_parent.ResolutionViewModels[index - 1];
                        }
                        catch (Exception) { /*Do nothing*/ }
                    }
                }
            }
            catch (Exception) { /*Do nothing*/ }
        }

        private RelayCommand _copyCommand;
        public RelayCommand CopyCommand
        {
            get
            {
                return _copyCommand ?? (_copyCommand = new RelayCommand(DoCopyCommand, true));
            }
        }
        /// <summary>
        /// Walks only custom resolutions, in list order. Returns the number of the first one that
        /// looks unused: its name contains "Empty", its pixel clock is under 0.1 and HActive is
        /// below 1. Returns 0 when there is none, which callers treat as out of range.
        /// </summary>
        public int GetFirstEmptyIndex()
        {
            foreach (var item in _parent.Parent.Scaler.Resolutions.Where(r => r.IsCustomResolution))
            {
                if (item.Name.Contains("Empty") && item.PixelClock < 0.1M && item.HActive < 1)
                {
                    //found the empty resolution
                    return item.Number;
                }
            }

            return 0;
        }

        /// <summary>
        /// Shows the copy-target picker owned by the editor window. Returns the chosen slot number,
        /// or 0 when the dialog is cancelled or closed. copyFrom is only a label, used in the title
        /// and passed to the view model.
        /// </summary>
        public int GetCopytoResIndex(string copyFrom)
        {
            CopySelectViewModel cpVM = new CopySelectViewModel(_parent.Parent.Scaler, copyFrom);
            Window resolutionEditorParent = GetResolutionEditorParentWindow();
            CopySelectView cpView = new CopySelectView() { DataContext = cpVM };
            var w = new Window { Content = cpView, Title = "Copy Resolution from " + copyFrom, Width = 500, Height=270, Owner = resolutionEditorParent, WindowStartupLocation = WindowStartupLocation.CenterOwner };
            bool? dialogResult = w.ShowDialog();
            bool cpViewResult = dialogResult != null && (bool)dialogResult;
            return  cpViewResult == true ? cpVM.CopytoIndex : 0;   //if not OK return 0
            
        }

        public async void DoCopyCommand()
        {
            try
            {
                // An empty slot is used directly; the user is asked to choose only when none is
                // found between 1000 and the highest number in the list. For example, with no
                // empty slot GetFirstEmptyIndex gives 0, which is below 1000, so the picker opens.
                // Cancelling it returns 0 again, and the range check below skips the copy. An
                // empty list makes Max throw, and the outer catch swallows that.
                int copytoIndex = GetFirstEmptyIndex();
                if(copytoIndex<1000|| copytoIndex > _parent.Parent.Scaler.Resolutions.Max(r => r.Number))
                {
                    copytoIndex = GetCopytoResIndex(Resolution.Number.ToString()+" ("+Resolution.Name+")");
                }

                if (copytoIndex >= 1000 && copytoIndex <= _parent.Parent.Scaler.Resolutions.Max(r => r.Number))
                {
                    // The target starts as a fresh Resolution filled from this row's values
                    // together with the target slot number. The source row is not changed.
                    Resolution resolutionToCopy = new Resolution(Resolution);
                    Resolution resolutionToEdit = new Resolution();
                    resolutionToEdit.Update(resolutionToCopy,copytoIndex);

                    // A blank Resolution is passed as the previous values, with true as the third
                    // argument. DoEditCommand instead passes the real previous values and false.
                    Resolution resolutionNotEdit = new Resolution();

                    AddEditResolutionViewModel aerVM = new AddEditResolutionViewModel(_parent.Parent.Scaler, resolutionToEdit);
                    Window resolutionEditorParent = GetResolutionEditorParentWindow();
                    AddEditResolutionView aerView = new AddEditResolutionView(true, resolutionToEdit.Number, Resolution.Number, Resolution.Name) { DataContext = aerVM };

                    var w = new Window { Content = aerView, Title = "Edit Custom Resolution", Width = 1265, Height = 470, Owner = resolutionEditorParent, WindowStartupLocation = WindowStartupLocation.CenterOwner };
                    bool? dialogResult = w.ShowDialog();
                    bool aerViewResult = dialogResult != null && (bool)dialogResult;

                    if (aerViewResult == true && resolutionToEdit.Number >= 1000)
                    {
                        try
                        {
                            // The row is looked up by the slot number chosen before the dialog. If
                            // no row has that number, selectedItem is null, the next line throws,
                            // and the inner catch ends the copy before any button is disabled.
                            var selectedItem = _parent.ResolutionViewModels.FirstOrDefault(r => r.Resolution.Number == copytoIndex);  //update the ResolutionViewModel.Resolution

                            // The local row is updated before the device write; a failed write
                            // puts its old values back.
                            Resolution resolutionNotCopied = new Resolution(selectedItem.Resolution);
                            selectedItem.Resolution.Update(resolutionToEdit,0);

                            SetAllButtonEnable(false);

                            // Busy captions go on two rows: Edit on the target row and Copy on
                            // this source row.
                            selectedItem.EditContent = "......";
                            CopyContent = "......";

                            try
                            {
                                await _parent.ReadingRes.DoUpdateResolution(resolutionToEdit, resolutionNotEdit, true, _parent._cts.Token);
                            }
                            catch (Exception ex)
                            {
                                selectedItem.Resolution.Update(resolutionNotCopied, 0);
                                ShowWriteFailed(ex);
                            }

                            CopyContent = "Copy";

                            SetAllButtonEnable(true);

                            selectedItem.EditContent = "Edit";

                            // Selection moves to the target row, not to the row the copy came
                            // from.
                            _parent.SelectedItem = selectedItem;
                        }
                        catch (Exception) { /*Do nothing*/ }

                    }
                }
            }
            catch (Exception) { /*Do nothing*/ }
        }
        #endregion   // command handle 
    }
}
