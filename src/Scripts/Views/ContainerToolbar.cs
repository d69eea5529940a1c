/*
 * Builds a column of ContainerButtons from a list of button types, giving each a toggle flag and
 * default and toggled sprites from indices into buttonIcons.icons. It relays every button's press
 * and release as ButtonPressed and ButtonReleased events carrying the type. On release, a
 * toggleable button is flipped, and the Volume button also toggles its volume track. Values from
 * that track are forwarded through VolumeChanged and update the Volume button's sprite. Lookups by
 * type return the first matching button.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BraviLor.Scripts.Models;
using BraviLor.Scripts.Services;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace BraviLor.Scripts.Views
{
    public class ContainerToolbar : MonoBehaviour
    {
        public enum ButtonType
        {
            Close,
            Fullscreen,
            Play,
            Volume,
            FloorPlan,
            Dimensions,
            Favourite,
            Mail
        }
        
        [SerializeField]
        private RectTransform buttonPrefab;
        [SerializeField]
        private ButtonIcons buttonIcons;
        [SerializeField]
        private VerticalLayoutGroup toolbarLayoutGroup;
        [SerializeField]
        private ContainerVolumeTrack containerVolumeTrack;
        
        /// <summary>
        /// Buttons are stored in Init order. With duplicate types, only the first is reachable
        /// through the lookups below, although every copy still raises events.
        /// </summary>
        private readonly List<ContainerButton> _buttons = new List<ContainerButton>();
        
        public Action<ButtonType> ButtonPressed;
        public Action<ButtonType> ButtonReleased;
        public Action<float> VolumeChanged;
        
        /// <summary>
        /// Appends to the existing buttons, so calling it again adds a second set. Every button's
        /// callbacks go to OnButtonPress and OnButtonRelease.
        /// </summary>
        public void Init(List<ButtonType> buttonTypes, WallModeTheme wallModeTheme)
        {
            foreach (var type in buttonTypes)
            {
                var containerButton = Object.Instantiate(buttonPrefab, transform).GetComponent<ContainerButton>();
                var defaultIconIndex = 0;
                var toggledIconIndex = 0;

                switch (type)
                {
                    case ButtonType.Close:
                        break;
                    case ButtonType.Fullscreen:
                        containerButton.toggleable = true;
                        defaultIconIndex = 1;
                        toggledIconIndex = 2;
                        break;
                    case ButtonType.Volume:
                        // The serialized track is cloned under the Volume button, and the field is
                        // then pointed at the clone. From then on, SetVolume, OnButtonRelease and
                        // OnDestroy work on that instance.
                        containerVolumeTrack = Object.Instantiate(containerVolumeTrack.gameObject, containerButton.transform).GetComponent<ContainerVolumeTrack>();
                        containerVolumeTrack.OnValueChanged += OnValueChanged;
                        containerVolumeTrack.SetTheme(wallModeTheme);
                        
                        containerButton.toggleable = true;
                        defaultIconIndex = 5;
                        toggledIconIndex = 5;
                        break;
                    case ButtonType.Play:
                        containerButton.toggleable = true;
                        defaultIconIndex = 4;
                        toggledIconIndex = 3;
                        break;
                    case ButtonType.FloorPlan:
                        containerButton.toggleable = true;
                        defaultIconIndex = 7;
                        toggledIconIndex = 7;
                        break;
                    case ButtonType.Dimensions:
                        containerButton.toggleable = true;
                        defaultIconIndex = 8;
                        toggledIconIndex = 8;
                        break;
                    case ButtonType.Favourite:
                        containerButton.toggleable = true;
                        defaultIconIndex = 9;
                        toggledIconIndex = 10;
                        break;
                    case ButtonType.Mail:
                        defaultIconIndex = 11;
                        break;
                    default:
                        // Every current enum member has a case, so this only throws for values
                        // outside the enum.
                        throw new ArgumentOutOfRangeException("buttonType", type, null);
                }

                containerButton.OnPress += OnButtonPress;
                containerButton.OnRelease += OnButtonRelease;
                // These are indices into buttonIcons.icons, so the array must hold at least 12
                // entries for Mail's index 11.
                containerButton.defaultIcon = buttonIcons.icons[defaultIconIndex];
                containerButton.toggledIcon = buttonIcons.icons[toggledIconIndex];
                containerButton.Icon = containerButton.defaultIcon;
                containerButton.WallModeTheme = wallModeTheme;
                // Caching after the theme is applied makes the theme's primary colour the one
                // highlights fade back to.
                containerButton.CacheBackgroundColour();
                containerButton.type = type;
                containerButton.Visible = true;
                
                _buttons.Add(containerButton);
            }
        }

        /// <summary>
        /// In fullscreen the buttons are centred vertically and the Close button gets a bottom
        /// border. Otherwise the column is bottom-aligned with no border.
        /// </summary>
        public void ToggleFullscreen(bool isFullscreen)
        {
            if (isFullscreen)
            {
                ShowButtonBottomBorder(ButtonType.Close, true);
                toolbarLayoutGroup.childAlignment = TextAnchor.MiddleCenter;
            }
            else
            {
                toolbarLayoutGroup.childAlignment = TextAnchor.LowerCenter;
                ShowButtonBottomBorder(ButtonType.Close, false);
            }
        }
        
        public void ToggleButton(ButtonType type)
        {
            var button = _buttons.FirstOrDefault(button => button.type == type);
            if (button == null)
            {
                return;
            }
            button.Toggle();
        }

        /// <summary>
        /// Returns false when no button of that type exists, the same as an inactive one.
        /// </summary>
        public bool GetButtonState(ButtonType type)
        {
            var button = _buttons.FirstOrDefault(button => button.type == type);

            return button != null && button.Active;
        }

        /// <summary>
        /// The volume track's Value is written before any button lookup. Values above 0.05 use
        /// icons[5] and anything lower uses icons[6]; for example, 0.03 selects icons[6].
        /// </summary>
        public void SetVolume(float value)
        {
            containerVolumeTrack.Value = value;

            var volumeButton = _buttons.FirstOrDefault(button => button.type == ButtonType.Volume);
            if (volumeButton == null)
            {
                return;
            }

            volumeButton.Icon = value > 0.05f
                ? buttonIcons.icons[5]
                : buttonIcons.icons[6];
        }
        
        /// <summary>
        /// ButtonReleased is raised before the toggle, so a listener that calls GetButtonState sees
        /// the state from before this release.
        /// </summary>
        private void OnButtonRelease(ContainerButton containerButton)
        {
            ButtonReleased?.Invoke(containerButton.type);

            if (!containerButton.toggleable)
            {
                return;
            }

            containerButton.Toggle();

            if (containerButton.type == ButtonType.Volume)
            {
                containerVolumeTrack.Toggle();
            }
            else if (containerButton.type == ButtonType.Favourite)
            {
                // The Favourite sprite follows the new Active state, using icons[10] when active
                // and icons[9] otherwise.
                containerButton.Icon = containerButton.Active ? buttonIcons.icons[10] : buttonIcons.icons[9];
            }
        }

        private void OnButtonPress(ContainerButton containerButton)
        {
            ButtonPressed?.Invoke(containerButton.type);
        }

        /// <summary>
        /// Listeners receive the value before SetVolume pushes it back to the track and updates the
        /// Volume sprite.
        /// </summary>
        private void OnValueChanged(float value)
        {
            VolumeChanged?.Invoke(value);
            SetVolume(value);
        }

        public void SetButtonVisibility(ButtonType type, bool value)
        {
            var button = _buttons.FirstOrDefault(b => b.type == type);
            if (button != null)
            {
                button.Visible = value;
            }
        }

        private void ShowButtonBottomBorder(ButtonType type, bool value)
        {
            var button = _buttons.FirstOrDefault(b => b.type == type);
            if (button != null)
            {
                button.ShowBottomBorder = value;
            }
        }
        
        /// <summary>
        /// Detaches the handlers from each button and, for a Volume button, from the track. This is
        /// so events raised during teardown do not reach this toolbar.
        /// </summary>
        private void OnDestroy()
        {
            foreach (var containerButton in _buttons)
            {
                containerButton.OnPress -= OnButtonPress;
                containerButton.OnRelease -= OnButtonRelease;
                
                if (containerButton.type == ButtonType.Volume)
                {
                    containerVolumeTrack.OnValueChanged -= OnValueChanged;
                }
            }
        }
    }
}
