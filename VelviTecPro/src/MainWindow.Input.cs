using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using RalteVia;
using VelviTecPro.Properties;

namespace VelviTecPro
{
    public partial class MainWindow
    {
        private const byte VK_CAPITAL = 0x14;
        private const uint KEYEVENTF_EXTENDEDKEY = 0x1;
        private const uint KEYEVENTF_KEYUP = 0x2;

        [DllImport("user32.dll")]
        private static extern void keybd_event(byte bVk, byte bScan, uint dwFlags, UIntPtr dwExtraInfo);

        /// <summary>
        /// A click or touch on a template control: drag, press animation, click sound, then the
        /// control's Click macros. The element's own Tag is "window;id;name".
        /// </summary>
        private void PerformClick(FrameworkElement fe)
        {
            if (fe == null || fe.Tag == null)
                return;
            MyisMouseDown = true;

            string[] tagsplit = fe.Tag.ToString().Split(';');
            string windowTagId = tagsplit[0];
            string thisControlId = tagsplit.Length > 1 ? tagsplit[1] : "";

            QTPWindow currentWindow = FindQTPWindowByTag(windowTagId);
            if (currentWindow == null || currentWindow.QTPTemplate == null)
            {
                MyisMouseDown = false;
                ShowMessage("Could not Find Target Window");
                return;
            }
            QTPControl qTPControl = FindQTPControlById(currentWindow.QTPTemplate.QTPControls, thisControlId);
            if (qTPControl == null)
            {
                MyisMouseDown = false;
                ShowMessage("Could not Find Target Control");
                return;
            }
            if (!qTPControl.isEnabled)
            {
                MyisMouseDown = false;
                return;
            }

            if (qTPControl.isDragHandle)
                DragTemplateWindow(currentWindow);

            if (Settings.Default.ClickAnimation)
            {
                AnimateButtonPress(fe);
                // The press ends with the animation, so the mouse press WPF promotes from the
                // same touch is not taken as a second click.
                DispatcherTimer release = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(MyAnimationDuration) };
                release.Tick += (s, e) => { release.Stop(); MyisMouseDown = false; };
                release.Start();
            }
            else
            {
                MyisMouseDown = false;
            }

            if (qTPControl.PlayClickSound)
                PlayClickSoundFile();

            RunMacros(qTPControl.QTPMacroDefs, "Click", windowTagId, thisControlId);
        }

        /// <summary>
        /// DragMove throws unless the left mouse button is down, which is not the case when the
        /// event came from media or a page load. The exception is swallowed so the macros still
        /// run. Activate moves focus to the window, so the previous foreground window is saved and
        /// given focus back after the drag.
        /// </summary>
        private void DragTemplateWindow(QTPWindow window)
        {
            IntPtr previousForegroundWindow = GetForegroundWindow();
            try
            {
                window.Activate();
                window.DragMove();
            }
            catch (Exception)
            {
            }
            SetForegroundWindow(previousForegroundWindow);
        }

        /// <summary>
        /// Plays the click sound when its file exists. Any playback failure is ignored so it never
        /// stops the click or selection handling.
        /// </summary>
        private void PlayClickSoundFile()
        {
            try
            {
                if (File.Exists(Settings.Default.ClickSound))
                {
                    var player = new System.Media.SoundPlayer(Settings.Default.ClickSound);
                    player.Play();
                    player.Dispose();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Shrinks the element to MyPressedScale and back around its centre.
        /// </summary>
        private void AnimateButtonPress(FrameworkElement fe)
        {
            if (fe == null)
                return;
            ScaleTransform scale = fe.RenderTransform as ScaleTransform;
            if (scale == null || scale.IsFrozen)
            {
                scale = new ScaleTransform(1, 1);
                fe.RenderTransform = scale;
            }
            fe.RenderTransformOrigin = new Point(0.5, 0.5);
            DoubleAnimation press = new DoubleAnimation(1, MyPressedScale, TimeSpan.FromMilliseconds(MyAnimationDuration)) { AutoReverse = true };
            scale.BeginAnimation(ScaleTransform.ScaleXProperty, press);
            scale.BeginAnimation(ScaleTransform.ScaleYProperty, press);
        }

        /// <summary>
        /// Called by the fast timer: while a shown template has Caps Lock keys, Caps Lock stays on.
        /// </summary>
        private void SetCapsLock()
        {
            bool hasCapsLockKeys = QTPTemplate != null && QTPTemplate.HasCapsLockKeys;
            foreach (Window owned in OwnedWindows)
            {
                QTPWindow window = owned as QTPWindow;
                if (window != null && window.QTPTemplate != null && window.QTPTemplate.HasCapsLockKeys)
                    hasCapsLockKeys = true;
            }
            if (hasCapsLockKeys)
                SwitchCapsLockOn();
        }

        /// <summary>
        /// After a template is shown: if any of its controls is a Caps Lock key and Caps Lock is
        /// off, it is switched on.
        /// </summary>
        private void SetCapsLockStateForQTPControl(List<QTPControl> controls)
        {
            if (HasCapsLockControl(controls))
                SwitchCapsLockOn();
        }

        private static bool HasCapsLockControl(List<QTPControl> controls)
        {
            return controls != null && controls.Any(c => c.isCapsLock || HasCapsLockControl(c.QTChildren));
        }

        private static void SwitchCapsLockOn()
        {
            if (Keyboard.IsKeyToggled(Key.CapsLock))
                return;
            keybd_event(VK_CAPITAL, 0x45, KEYEVENTF_EXTENDEDKEY, UIntPtr.Zero);
            keybd_event(VK_CAPITAL, 0x45, KEYEVENTF_EXTENDEDKEY | KEYEVENTF_KEYUP, UIntPtr.Zero);
        }

        /// <summary>
        /// A binding path for a data column or property: plain and dotted names stay as they
        /// are; any other name becomes an indexer, with ^ escaping [, ] and ^.
        /// </summary>
        private string ConvertBindingPathSpecialCharacters(string path)
        {
            if (path == null)
                return "";
            if (path == "" || Regex.IsMatch(path, @"^[A-Za-z_][A-Za-z0-9_]*(\.[A-Za-z_][A-Za-z0-9_]*)*$"))
                return path;
            return "[" + Regex.Replace(path, @"[\[\]\^]", "^$0") + "]";
        }

        /// <summary>
        /// The same rule as TemplateHelpers: a "\Programs" path is rebased on the programs folder.
        /// </summary>
        private string ConvertProgramFolder(string FolderName)
        {
            return Helpers.TemplateHelpers.ConvertProgramFolder(FolderName);
        }
    }
}
