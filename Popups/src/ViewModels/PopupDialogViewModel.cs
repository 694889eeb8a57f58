/*
 * Extends the base popup view model into a dialog with a message, an optional image, an optional
 * checkbox and an extra info strip, and adds a way to await the user's choice. A caller sets
 * CallBackDelegate, calls GetResult to get a Task, or does both. CheckCallBack completes both for
 * Positive, Neutral or Negative, and CleanUp ends them as Canceled when the dialog goes away
 * without such a choice. Each path clears the delegate and the task source after use, so a later
 * call only sees what was registered since. SetExtraInfoMessage and SetCheckbox return this so
 * configuration calls can be chained.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using FFImageLoading.Work;
using FFImageLoading.Transformations;
using LannoLix.Util.Helpers;
using Popups.Models;
using Xamarin.Forms;

namespace Popups.ViewModels
{
    public class PopupDialogViewModel : PopupBaseViewModel
    {
        /// <summary>
        /// Created by GetResult and used once by CheckCallBack or CleanUp; it is null when nothing
        /// is awaiting a result.
        /// </summary>
        TaskCompletionSource<SelectionType> CallBackTaskCompletionSource;
        
        /// <summary>
        /// Receives the dialog's PopupKey and the new checked state.
        /// </summary>
        public delegate void CheckboxCallBack(string popupKey, bool IsChecked);
        public CheckboxCallBack CheckboxCallBackDelegate { get; set; } = null;
        string message = string.Empty;
        public string Message
        {
            get { return message; }
            set { 
                SetProperty<string>(ref message, value); 
            }
        }

        protected bool showImage = false;
        public bool ShowImage
        {
            get { return showImage; }
            set { 
                SetProperty<bool>(ref showImage, value); 
            }
        }


        string image = "";
        public string Image
        {
            get { return image; }
            set
            {
                SetProperty<string>(ref image, value);
                // Writes the showImage field, not ShowImage, so no PropertyChanged is raised for
                // ShowImage here; a blank or whitespace path turns the flag off.
                showImage = !string.IsNullOrWhiteSpace(image);
            }
        }

        protected bool checkboxIsVisble = false;
        protected bool checkboxChecked = false;
        ImageSource checkboxImageChecked;
        ImageSource checkboxImageUnhecked;
        string checkboxText;
        /// <summary>
        /// Ignores a null state. Otherwise it updates CheckboxChecked, which notifies the view,
        /// before calling the callback, so the callback can already read the new value.
        /// </summary>
        internal void OnCheckboxChecked(bool? isChecked)
        {
            if (isChecked != null)
            {
                CheckboxChecked = (bool)isChecked;
                CheckboxCallBackDelegate?.Invoke(PopupKey, (bool)isChecked);
            }
        }
        public bool CheckboxChecked
        {
            get { return checkboxChecked; }
            set { 
                SetProperty<bool>(ref checkboxChecked, value);
            }
        }
        public bool CheckboxIsVisble
        {
            get { return checkboxIsVisble; }
            set { 
                SetProperty<bool>(ref checkboxIsVisble, value); 
            }
        }
        public ImageSource CheckboxImageChecked
        {
            get { return checkboxImageChecked; }
            set { 
                SetProperty<ImageSource>(ref checkboxImageChecked, value); 
            }
        }
        public ImageSource CheckboxImageUnhecked
        {
            get { return checkboxImageUnhecked; }
            set { 
                SetProperty<ImageSource>(ref checkboxImageUnhecked, value); 
            }
        }
        public string CheckboxText
        {
            get { return checkboxText; }
            set { 
                SetProperty<string>(ref checkboxText, value); 
            }
        }

        private string textColorMessage = "Black";
        public String TextColorMessage
        {
            get { return textColorMessage; }
            set
            {
                SetProperty(ref textColorMessage, value);
            }
        }
        
        /// <summary>
        /// Defaults to 400; a change notifies bound views.
        /// </summary>
        private double dialogWidth = 400;
        public double DialogWidth
        {
            get { return dialogWidth; }
            set
            {
                SetProperty(ref dialogWidth, value);
            }
        }

        #region ExtraInfoView
        public bool hasExtraInfo = false;
        public bool HasExtraInfo
        {
            get { return hasExtraInfo; }
            set
            {
                SetProperty(ref hasExtraInfo, value);
            }
        }

        public string extraInfoText;
        public String ExtraInfoText
        {
            get { return extraInfoText; }
            set
            {
                SetProperty(ref extraInfoText, value);
            }
        }
        public ImageSource extraInfoIcon = null;
        public ImageSource ExtraInfoIcon
        {
            get { return extraInfoIcon; }
            set
            {
                SetProperty(ref extraInfoIcon, value);
            }
        }
        public string extraInfoForgroundColor;
        public String ExtraInfoForgroundColor
        {
            get { return extraInfoForgroundColor; }
            set
            {
                SetProperty(ref extraInfoForgroundColor, value);
            }
        }
        public string extraInfoBackgroundColor;
        public String ExtraInfoBackgroundColor
        {
            get { return extraInfoBackgroundColor; }
            set
            {
                SetProperty(ref extraInfoBackgroundColor, value);
            }
        }

        /// <summary>
        /// The fill must be inflaited eaither by direct value (extraInfoForgroundColor) or by embedded resource color hex
        /// </summary>
        public List<ITransformation> ExtraInfoIconTransformations
        { get; private set; }

        /// <summary>
        /// HasExtraInfo follows whether the text has any visible characters. A null icon leaves any
        /// earlier ExtraInfoIcon in place. A missing foreground falls back to black at 80% alpha
        /// and a missing background to orange at 20% alpha, both as hex strings from ColorHelper.
        /// </summary>
        public PopupDialogViewModel SetExtraInfoMessage(string extraInfoText, ImageSource extraInfoIcon = null, string extraInfoForgroundColor = "", string extraInfoBackgroundColor= "")
        {
            this.HasExtraInfo = !string.IsNullOrWhiteSpace(extraInfoText);
            this.ExtraInfoText = extraInfoText;
            if(extraInfoIcon != null) 
                this.ExtraInfoIcon = extraInfoIcon;

            if (!string.IsNullOrWhiteSpace(extraInfoForgroundColor))
            {
                this.ExtraInfoForgroundColor = extraInfoForgroundColor;
                // A tint is built only when a foreground color was given and ImageHelper sees the
                // icon as an embedded source. The tint uses that color, checked by ColorHelper
                // with black and 0.7 as fallback arguments. An exception leaves
                // ExtraInfoIconTransformations as it was.
                if (ImageHelper.IsEmbeddedIconSource(ExtraInfoIcon))
                {
                    try
                    {
                        ExtraInfoIconTransformations = new List<ITransformation>() {
                            {
                                new TintTransformation() {
                                HexColor = ColorHelper.HexValidateHexColorAndAlpha(ExtraInfoForgroundColor, Color.Black, 0.7) ,  EnableSolidColor = true
                                }
                            }
                        };
                    }
                    catch { }
                }
            }
            else
                this.ExtraInfoForgroundColor = ColorHelper.GetHexColorString(Color.Black.MultiplyAlpha(0.8), true);

            if (!string.IsNullOrWhiteSpace(extraInfoBackgroundColor))
                this.ExtraInfoBackgroundColor = extraInfoBackgroundColor;
            else
                this.ExtraInfoBackgroundColor = ColorHelper.GetHexColorString(Color.Orange.MultiplyAlpha(0.2), true);

            return this;
        }
        #endregion

        /// <summary>
        /// Does nothing and returns false for any other SelectionType, such as Canceled. For the
        /// three button types, the delegate gets a null result and is cleared before the task is
        /// completed, so each registration fires at most once through here.
        /// </summary>
        public bool CheckCallBack(SelectionType type)
        {
            if (type == SelectionType.Positive || type == SelectionType.Neutral || type == SelectionType.Negative)
            {
                CallBackDelegate?.Invoke(type, null);
                CallBackDelegate = null;
                if (CallBackTaskCompletionSource != null)
                {
                    // Nulling the field straight after SetResult means a repeat call finds no
                    // source and skips this block.
                    CallBackTaskCompletionSource.SetResult(type);
                    CallBackTaskCompletionSource = null;
                }
                return true;
            }

            return false;
        }
        public Task<SelectionType> GetResult()
        {
            // Replaces any earlier source without completing it, so CheckCallBack or CleanUp
            // finish only the most recently returned Task.
            CallBackTaskCompletionSource = new TaskCompletionSource<SelectionType>();
            return CallBackTaskCompletionSource.Task;
        }
        
        public void CleanUp()
        {
            // Reports Canceled to the delegate and moves the awaited Task to the canceled state,
            // so an awaiting caller gets a TaskCanceledException instead of a SelectionType.
            CallBackDelegate?.Invoke(SelectionType.Canceled, null);
            CallBackDelegate = null;
            if (CallBackTaskCompletionSource != null)
            {
                CallBackTaskCompletionSource.SetCanceled();
                CallBackTaskCompletionSource = null;
            }
                
        }

        /// <summary>
        /// Sets the checkbox to be presents
        /// </summary>
        /// <param name="text">the text of the toggle</param>
        /// <param name="checkedImage">the on image</param>
        /// <param name="uncheckedImage">the off image</param>
        /// <param name="checkboxChecked">if in a toggled state</param>
        /// <returns></returns>
        public PopupDialogViewModel SetCheckbox(string text, ImageSource checkedImage, ImageSource uncheckedImage, CheckboxCallBack callback,  bool checkboxChecked = false)
        {
            this.CheckboxText = text;
            this.CheckboxImageChecked = checkedImage;
            this.CheckboxImageUnhecked = uncheckedImage;
            this.CheckboxCallBackDelegate = callback;
            // The initial state is set directly, without calling the callback, so it is not
            // reported as a user change; the checkbox is made visible last.
            this.CheckboxChecked = checkboxChecked;
            this.CheckboxIsVisble = true;
            return this;
        }
    }
}
