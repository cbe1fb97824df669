/*
 * Base control for one wizard step, to be subclassed. Overrides of the virtual members supply a
 * title, a description, button captions and flags, and null or false means none. The internal
 * OnLeave and PageLoadInternal route navigation to the protected hooks OnNext, OnBack and
 * OnWizardPageLoad. LeftSideImage can keep a picture box's width in proportion to its height as
 * the page resizes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace talnerex.SPS.Utility.Wizards
{
    [ToolboxItem(false)]
    public class WizardPage : UserControl
    {
        private double _imgProportion;
        private PictureBox _imgContainer;
        private bool _isResizeRegistered; 
        #region Constructor/properties

        private WizardContainer _wizard;

        public WizardPage()
        { }

        internal WizardContainer Wizard
        {
            get { return _wizard; }
            set { _wizard = value; }
        }

        public virtual string Title
        {
            get { return null; }
        }

        public virtual string Description
        {
            get { return null; }
        }

        public virtual string GetButtonCaption(WizardButtons wizardButton)
        {
            return null;
        }

        public virtual bool HideHeader
        {
            get { return false; }
        }

        public virtual string HelpIdentificator
        {
            get { return null; }
        }

        public virtual bool DisableNavigation
        {
            get { return false; }
        }

        protected virtual bool OnNext()
        {
            return true;
        }

        protected virtual bool OnBack()
        {
            return true;
        }

        protected virtual void OnWizardPageLoad(bool isNext)
        {
            
        }

        protected void SetButtonState(WizardButtons wizardButton, bool isEnabled)
        {
            // Wizard must be set first; while _wizard is null this throws NullReferenceException.
            _wizard.SetButtonState(wizardButton, isEnabled);
        }

        protected PictureBox LeftSideImage
        {
            get { return _imgContainer; }
            set
            {
                PictureBox imgContainer = value;
                // Rejects a null box, a box with no image, or an image of zero height, which would
                // make the ratio below divide by zero.
                if (!(imgContainer != null && imgContainer.Image != null && imgContainer.Image.Height > 0))
                {
                    throw new Exception("You should path image container with valid image in it!");
                }
                _imgContainer = imgContainer;
                _imgContainer.SizeMode = PictureBoxSizeMode.StretchImage;
                // Width-to-height ratio, cast to double to avoid integer division; a 120x300 image
                // gives 0.4.
                _imgProportion = (double)_imgContainer.Image.Width / _imgContainer.Image.Height;

                // Attaching the handler only once stops repeated assignments from running the
                // resize several times.
                if (!_isResizeRegistered)
                {
                    Resize += WizardPage_Resize;
                    _isResizeRegistered = true;
                }
            }
        }

        #endregion

        #region Internal functions
        /// <summary>
        /// isNext selects OnNext, otherwise OnBack, and returns that hook's result unchanged.
        /// </summary>
        internal bool OnLeave(bool isNext)
        {
            if (isNext)
            {
                return OnNext();
            }
            return OnBack();
        }

        internal void PageLoadInternal(bool isNext)
        {
            OnWizardPageLoad(isNext);
        }

        #endregion
        #region Image Resizing
        private void WizardPage_Resize(object sender, EventArgs e)
        {
            if (_imgContainer==null || _imgProportion<=0) return;           
            // Keeps the image's aspect: with ratio 0.4 and a 250-pixel-high box the width becomes
            // 100; Floor rounds down, and a result of 0 is not applied.
            int width = (int) Math.Floor(_imgContainer.Height*_imgProportion);
            if (width > 0)
            {
                _imgContainer.Width = width;
            }
        }
        #endregion

    }

}
