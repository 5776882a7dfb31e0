/*
 * Holds optional ordering, default-button and custom-drawer hints that are attached to config
 * entries as description tags.
 */
using System;
using BepInEx.Configuration;

namespace StudioLoadUnfreeze
{
    internal sealed class ConfigurationManagerAttributes
    {
        public int? Order;
        public bool? HideDefaultButton;
        public Action<ConfigEntryBase> CustomDrawer;
    }
}
