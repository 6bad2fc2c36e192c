// Stand-in for MahApps.Metro.IconPacks (not served by the registry): a spinner glyph that turns when Spin is set.
using System;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/iconpacks", "MahApps.Metro.IconPacks")]

namespace MahApps.Metro.IconPacks
{
    public class PackIconFontAwesome : TextBlock
    {
        private bool _spin;

        public PackIconFontAwesome()
        {
            // Shows one fixed glyph for every icon, while the real control draws the path of its
            // Kind.
            Text = "\u27F3";
            FontSize = 32;
            RenderTransformOrigin = new System.Windows.Point(0.5, 0.5);
            RenderTransform = new RotateTransform();
        }

        public bool Spin
        {
            get => _spin;
            set
            {
                _spin = value;
                var turn = value ? new DoubleAnimation(0, 360, TimeSpan.FromSeconds(1)) { RepeatBehavior = RepeatBehavior.Forever } : null;
                RenderTransform.BeginAnimation(RotateTransform.AngleProperty, turn);
            }
        }
    }
}
