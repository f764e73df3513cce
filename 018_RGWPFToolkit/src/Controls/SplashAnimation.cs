/*
 * Plays a frame-by-frame splash animation on the image part of this control's template.
 * OnApplyTemplate fetches the Image named PART_Image. Then, only when no storyboard exists yet,
 * LoadPics builds one from 83 packaged PNG frames and starts it against this control.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace RG.WPF.Toolkit.Controls
{
    /// <summary>
    /// 启动动画
    /// </summary>
    public class SplashAnimation : UserControl
    {
        static SplashAnimation()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SplashAnimation), new FrameworkPropertyMetadata(typeof(SplashAnimation)));
        }

        #region fields
        private Storyboard storyboard;
        private Image PART_Image;
        #endregion

        #region 方法重载
        /// <summary>
        /// 重载
        /// </summary>
        public override void OnApplyTemplate()
        {
            // The as cast yields null when the template has no Image with this name, and LoadPics
            // then uses that value as the animation target.
            this.PART_Image = this.GetTemplateChild("PART_Image") as Image;
            // Only the first template application builds and starts the storyboard; later
            // applications keep the stored one and do not call Begin again.
            if (this.storyboard == null)
            {
                this.LoadPics();
            }
            base.OnApplyTemplate();
        }
        /// <summary>
        /// 动态加载图片
        /// </summary>
        private void LoadPics()
        {
            try
            {
                //now begin animation
                this.storyboard = new Storyboard();
                for (int i = 0; i < 83; i++)
                {
                    ObjectAnimationUsingKeyFrames keyframeAnimation = new ObjectAnimationUsingKeyFrames();

                    //create bitmap image for ith frame
                    BitmapImage bitmap = new BitmapImage();
                    bitmap.BeginInit();
                    // Frame numbers run from 1 to 83 and are padded to two digits, so i = 0 loads
                    // logo_00001.png and i = 82 loads logo_00083.png.
                    bitmap.UriSource = new Uri("pack://application:,,,/RG.WPF.Toolkit;component/Resources/splash/logo_000" + (i + 1).ToString().PadLeft(2, '0') + ".png");
                    bitmap.CacheOption = BitmapCacheOption.Default;
                    bitmap.EndInit();
                    DiscreteObjectKeyFrame keyFrame = new DiscreteObjectKeyFrame();
                    // Frames are 30 ms apart, so the last frame appears at 82 × 30 = 2460 ms.
                    keyFrame.KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(i*30));
                    keyFrame.Value = bitmap;
                    keyframeAnimation.KeyFrames.Add(keyFrame);


                    Storyboard.SetTargetProperty(keyframeAnimation, new PropertyPath("(Image.Source)"));
                    Storyboard.SetTarget(keyframeAnimation, this.PART_Image);
                    this.storyboard.Children.Add(keyframeAnimation);
                }
                this.storyboard?.Begin(this);
            }
            catch
            {
            }
        }
        #endregion
    }
}
