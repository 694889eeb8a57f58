/*
 * Settings-page item that reads and writes its value in an ISettings store under its key and, on
 * read, turns string values starting with the embedded-resource assembly prefix into an image
 * source.
 */
using System;
using Plugin.Settings.Abstractions;
using Plugin.SettingsPage.Models;
using LannoLix.Portable;
using Xamarin.Forms;

namespace LannoLix.Common.Models
{
    public class EmbeddedImageSettingsItem : SettingsItem
    {
        public EmbeddedImageSettingsItem(ISettings settings = null, string key = null, object defaultValue = null) : base(settings, key, defaultValue)
        {
            
        }

        public override object Value
        {
            get 
            {
                // Without a key nothing is looked up and the default is returned as it is.
                var value = string.IsNullOrWhiteSpace(Key) ? Default : GetValue(Key, Default);

                // Return Embedded Resource when image type
                if (value is string s)
                {
                    if (s.StartsWith(EmbeddedResources.RESOURCE_ASSEMBLY))
                    {
                        var embedded_icon = ImageSource.FromResource(s);
                        if (embedded_icon != null)
                            return embedded_icon;
                        else
                            return s;
                    }
                }
                return value;
            }

            set 
            { 
                // The check compares against the raw stored value, not the image the getter may
                // return, so writing back the same string does nothing and raises no change.
                if (string.IsNullOrWhiteSpace(Key) || object.Equals(GetValue(Key, Default), value)) 
                    return;

                SetValue(Key, value);
                OnPropertyChanged();
            }
        }
    }
}
