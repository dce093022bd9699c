/*
 * A view model for a WPF editor that manages a list of item objects. The constructor fills Types
 * with every value of the given enum type and copies the incoming objects into Models, which the
 * view binds to. Commands open a ConfigWindow dialog to edit or create an item, remove an item, or
 * move it one place up or down. Each command changes Models in place, so bound views see the
 * change through the collection's own notifications. The stored type decides whether Add creates
 * an InputItem or an OutputItem.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using LogTool.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace LogTool
{
    public class ItemsConfigViewModel<EnumType> : ViewModelBase
    {
        /// <summary>
        /// Kept only so that ExecuteAddCommand can choose which kind of item to create.
        /// </summary>
        private Type _type;
        private ObservableCollection<EnumType> types = new ObservableCollection<EnumType>();
        public ObservableCollection<EnumType> Types
        {
            get => types;
            set
            {
                if(types == value)
                {
                    return;
                }
                types = value;
                RaisePropertyChanged(TypesPropertyName);
            }
        }

        /// <summary>
        /// Property names passed to RaisePropertyChanged when Types or Models is replaced as a
        /// whole.
        /// </summary>
        public const string TypesPropertyName = "Types";
        public const string ModelsPropertyName = "Models";
        private ObservableCollection<object> models = new ObservableCollection<object>();
        public ObservableCollection<object> Models
        {
            get => models;
            set
            {
                if(models == value)
                {
                    return;
                }
                models = value;
                RaisePropertyChanged(ModelsPropertyName);
            }
        }
        
        public ItemsConfigViewModel(IEnumerable<object> model,Type type)
        {
            _type = type;
            // Enum.GetValues throws ArgumentException if type is not an enum.
            Array values = Enum.GetValues(type);
            if (null != values)
            {
                // Each value is cast to EnumType, so EnumType must match type or this cast throws
                // InvalidCastException.
                foreach (EnumType value in values)
                {
                    Types.Add(value);
                }
            }
            // A null model leaves Models empty rather than failing.
            if (null != model)
            {

                foreach (var item in model)
                {
                    Models.Add(item);
                }
            }
        }

        private RelayCommand<object> openInfoCommand;
        public RelayCommand<object> OpenInfoCommand
        {
            get
            {
                return openInfoCommand
                    ?? (openInfoCommand = new RelayCommand<object>(ExecuteOpenInfoCommand, CanExecuteOpenInfoCommand));
            }
        }
        private void ExecuteOpenInfoCommand(object parameter)
        {
            // The parameter must be an item already in Models. Any other object makes the command
            // do nothing.
            var index = Models.IndexOf(parameter);
            if(index < 0)
            {
                return;
            }
            ConfigWindow cw = new ConfigWindow();
            cw.SetObject(parameter);
            cw.ShowDialog();
            // DialogResult is nullable, and only an explicit true counts as accepted. Closing the
            // window leaves it false or null.
            if (cw.DialogResult.HasValue && cw.DialogResult.Value)
            {
                // On accept, whatever the property grid holds replaces the item at its original
                // position.
                Models[index] = cw.propertyGrid.SelectedObject; 
            }
            else
            {
                // On cancel, the original object is assigned back to the same slot.
                Models[index] = parameter;
            }
        }
        /// <summary>
        /// All four CanExecute handlers return true, so the buttons are never disabled.
        /// Out-of-range cases are handled inside the Execute methods.
        /// </summary>
        private bool CanExecuteOpenInfoCommand(object parameter)
        {
            return true;
        }

        private RelayCommand<object> deleteCommand;
        public RelayCommand<object> DeleteCommand
        {
            get
            {
                return deleteCommand
                    ?? (deleteCommand = new RelayCommand<object>(ExecuteDeleteCommand, CanExecuteDeleteCommand));
            }
        }
        private void ExecuteDeleteCommand(object parameter)
        {
            if (Models.Contains(parameter))
            {
                // Remove drops only the first entry equal to the parameter. Duplicates after it
                // stay.
                Models.Remove(parameter);
            }
        }
        private bool CanExecuteDeleteCommand(object parameter)
        {
            return true;
        }

        private RelayCommand addCommand;
        public RelayCommand AddCommand
        {
            get
            {
                return addCommand
                    ?? (addCommand = new RelayCommand(ExecuteAddCommand, CanExecuteAddCommand));
            }
        }
        private void ExecuteAddCommand()
        {
            ConfigWindow cw = new ConfigWindow();
            // Any type other than InputType, not only an output enum, leads to a new OutputItem.
            if (_type == typeof(InputType))
            {
                cw.SetObject(new InputItem());
            }
            else
            {
                cw.SetObject(new OutputItem());
            }
            cw.ShowDialog();
            if (cw.DialogResult.HasValue && cw.DialogResult.Value)
            {
                // The new item is appended to the end of Models only when the dialog is accepted.
                // Cancelling discards it.
                Models.Add(cw.propertyGrid.SelectedObject);
            }
        }
        private bool CanExecuteAddCommand()
        {
            return true;
        }
        
        private RelayCommand<object> upCommand;
        public RelayCommand<object> UpCommand
        {
            get
            {
                return upCommand
                    ?? (upCommand = new RelayCommand<object>(ExecuteUpCommand, CanExecuteUpCommand));
            }
        }
        private void ExecuteUpCommand(object parameter)
        {
            if (Models.Contains(parameter))
            {
                var index = Models.IndexOf(parameter);
                // The first item cannot move up. For [A,B,C], Up on B finds index 1 and calls
                // Move(1,0), giving [B,A,C].
                if (index == 0)
                {
                    return;
                }
                Models.Move(index, index-1);
            }
        }
        private bool CanExecuteUpCommand(object parameter)
        {
            return true;
        }

        private RelayCommand<object> downCommand;
        public RelayCommand<object> DownCommand
        {
            get
            {
                return downCommand
                    ?? (downCommand = new RelayCommand<object>(ExecuteDownCommand, CanExecuteDownCommand));
            }
        }
        private void ExecuteDownCommand(object parameter)
        {
            if (Models.Contains(parameter))
            {
                var index = Models.IndexOf(parameter);
                // The last item cannot move down. For [A,B,C], Down on B finds index 1, which is
                // not 2, so Move(1,2) gives [A,C,B].
                if (index == Models.Count()-1)
                {
                    return;
                }
                Models.Move(index, index + 1);
            }
        }
        private bool CanExecuteDownCommand(object parameter)
        {
            return true;
        }
    }
}
