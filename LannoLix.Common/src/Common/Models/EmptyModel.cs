/*
 * Bindable state for an empty or loading placeholder: a title flag, an optional button with its
 * text, command and parameter, and colors. The constructor applies the accent-based style and, for
 * the LOADING type, hides the title and button and marks the model busy.
 */
using System;
using LannoLix.Common.Resources;
using LannoLix.Portable;
using LannoLix.Util.Helpers;
using Xamarin.Forms;

namespace LannoLix.Common.Models
{
    public class EmptyModel : BaseModel
    {
        // PROPERTIES: Visibility
        public bool hasTitle = true;
        public bool hasButton;

        // PROPERTIES: Values
        string buttonText = string.Empty;
        public System.Windows.Input.ICommand buttonCommand;
        string buttonCommandParameter = null;

        // PROPERTIES: Color & Style
        Color backgroundColor = Color.Transparent;
        Color buttonTextColor = Color.Transparent;

        public EmptyModel(EmptyType type)
        {
            this.EmptyType = type;

            // Default style
            LoadingColor = AppConfigResources.ColorAccent;
            // The text color is derived from the loading color, so LoadingColor has to be set
            // first.
            ButtonTextColor = ColorHelper.GetThemeBasedForegroundColor(LoadingColor);

            if (type == EmptyType.LOADING)
            {
                HasTitle = false;
                HasButton = false;
                IsBusy = true;
            }
        }

        public EmptyType EmptyType
        {
            get;
            private set;
        }

        public bool HasTitle
        {
            get { return hasTitle; }
            set { SetProperty(ref hasTitle, value);}
        }

        public string ButtonText
        {
            get
            {
                // Stored as given but always read upper-cased; a null text reads as null.
                return buttonText?.ToUpperInvariant();
            }
            set
            {
                SetProperty(ref buttonText, value);
            }
        }

        public bool HasButton
        {
            get { return hasButton;  }
            set { SetProperty(ref hasButton, value); }
        }

        public System.Windows.Input.ICommand ButtonCommand
        {
            get { return buttonCommand; }
            set
            {
                SetProperty(ref buttonCommand, value);
                // HasButton is recomputed only here, not when ButtonText changes: a command with
                // blank or missing text leaves the button hidden, and setting the text afterwards
                // does not show it, so set ButtonText before ButtonCommand.
                HasButton = (ButtonCommand != null && !string.IsNullOrWhiteSpace(ButtonText));
            }
        }

        public string ButtonCommandParameter
        {
            get { return buttonCommandParameter; }
            set { SetProperty(ref buttonCommandParameter, value); }
        }

        public Color BackgroundColor
        {
            get { return backgroundColor; }
            set { SetProperty(ref backgroundColor, value); }
        }

        public Color ButtonTextColor
        {
            get { return buttonTextColor; }
            set { SetProperty(ref buttonTextColor, value); }
        }
    }
}
