/*
 * Previews and edits key-frame animations of the scene's nodes. sceneNodes holds a working
 * position for each scene node, seeded from that node's Translation. The time in
 * CurrentTimeTextBox drives interpolation between the selected set's key frames, writing the
 * result into that map and into each model's transform. The position boxes let the user move the
 * selected node by hand, and Capture writes the working positions into a key frame at the current
 * time. Models are put back to their stored Translation on close and before a new set is made.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using Media3D = System.Windows.Media.Media3D;
using SYROFEN.Editor.Common;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace SYROFEN.Editor
{
    public partial class AnimationWindow : Window
    {
        /// <summary>
        /// Runs every 0.01 s, the same step OnAnimationTicks adds to the time text, so each tick
        /// advances the shown time by one interval.
        /// </summary>
        DispatcherTimer animationTimer;
        /// <summary>
        /// Set from Play until a tick, Pause or end-time change clears it; while set, the position
        /// boxes ignore edits.
        /// </summary>
        bool isAnimating;
        /// <summary>
        /// Working position per scene node. Interpolation and the position boxes change it, and
        /// nothing here writes it back to a node's Translation.
        /// </summary>
        Dictionary<SceneNode, Media3D.Vector3D> sceneNodes;

        public AnimationWindow()
        {
            InitializeComponent();
            Loaded += AnimationWindow_Loaded;

            animationTimer = new DispatcherTimer(TimeSpan.FromSeconds(0.01),
                DispatcherPriority.Normal, OnAnimationTicks, Dispatcher);

            isAnimating = false;
        }

        void OnAnimationTicks(object sender, EventArgs e)
        {
            // Invalid time text counts as 0, and the slider maximum holds the end time, which is 0
            // for invalid text.
            double currentTime = 0.0;
            Double.TryParse(CurrentTimeTextBox.Text, out currentTime);
            currentTime += 0.01;

            double endTime = TimelineSlider.Maximum;
            // Example: at 1.995 with end 2.0, the step gives 2.005, which is clamped to 2.0 and
            // ends playback on this tick.
            if (currentTime >= endTime)
            {
                currentTime = endTime;
                isAnimating = false;
            }

            // Two-decimal formatting rounds the stored time on every tick, keeping it on the 0.01
            // grid.
            CurrentTimeTextBox.Text = currentTime.ToString("0.00");
            
            // Stopping here also catches an end-time change that cleared the flag between ticks
            // without stopping the timer.
            if (!isAnimating)
                animationTimer.Stop();
        }
        
        protected void AnimationWindow_Loaded(object sender, RoutedEventArgs e)
        {
            LayoutRoot.DataContext = Core.Instance.SceneData;
            // Called by hand because the handler returns early until the window is loaded; it sets
            // the slider maximum from the end-time text already present.
            EndTimeTextBox_TextChanged(null, null);

            // TreeView init.
            ObservableCollection<SceneNode> nodesInTree = new ObservableCollection<SceneNode>();
            nodesInTree.Add(Core.Instance.SceneData.Root);
            SceneNodeTreeView.ItemsSource = nodesInTree;

            // Reset temporary scene nodes.
            sceneNodes = new Dictionary<SceneNode, Media3D.Vector3D>();
            // Must run on an empty map, because Dictionary.Add throws if a node is already a key.
            ResetTemporarySceneNode(Core.Instance.SceneData.Root); 
        }

        void ResetTemporarySceneNode(SceneNode node)
        {
            sceneNodes.Add(node, new Media3D.Vector3D(node.Translation.X, node.Translation.Y, node.Translation.Z));

            foreach (SceneNode child in node.Children)
            {
                // Depth-first over the whole subtree, so every node under the root gets an entry,
                // which UpdateSceneNodePositionsDisplay indexes without a check.
                ResetTemporarySceneNode(child);
            }
        }

        void EndTimeTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!IsLoaded)
                return;

            double endTime = 0.0;
            // A failed parse leaves endTime at 0, giving a zero-length timeline; negative values
            // are clamped to 0.
            if (Double.TryParse(EndTimeTextBox.Text, out endTime))
            {
                if (endTime < 0.0)
                    endTime = 0.0;
            }

            TimelineSlider.Maximum = endTime;
            // Only the flag is cleared; the timer keeps running until its next tick sees the flag
            // and stops.
            isAnimating = false;
        }

        void TimelineSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Two-decimal text rounds the slider's time; CurrentTimeTextBox_TextChanged parses it
            // back.
            CurrentTimeTextBox.Text = TimelineSlider.Value.ToString("0.00");
        }

        void CurrentTimeTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!IsLoaded)
                return;

            double currentTime = 0.0;
            // Example: with end time 2.0, the text 2.5 shows positions for time 0.
            if (Double.TryParse(CurrentTimeTextBox.Text, out currentTime))
            {
                // The slider maximum is the end time, 0 for invalid text. An out-of-range time
                // resets to 0 rather than being clamped.
                if (currentTime < 0 || currentTime > TimelineSlider.Maximum)
                    currentTime = 0;
            }

            TimelineSlider.Value = currentTime;
            
            // Positions are interpolated before the boxes are refreshed, so the boxes show values
            // for the new time.
            CalculateSceneNodesPositions(currentTime);
            UpdateSceneNodePositionsDisplay();
        }

        /// <summary>
        /// Matches Target against the node name with String.CompareTo, a culture-sensitive
        /// comparison. Key frames refer to scene nodes by name, not by object.
        /// </summary>
        bool IsKeyFrameContainsNode(SYROFEN.Common.KeyFrame kf, string nodeName)
        {
            foreach (SYROFEN.Common.AnimationNode anim in kf.Nodes)
            {
                if (anim.Target.CompareTo(nodeName) == 0)
                    return true;
            }

            return false;
        }

        SYROFEN.Common.AnimationNode GetAnimationNodeFromKeyFrame(SYROFEN.Common.KeyFrame kf, string nodeName)
        {
            foreach (SYROFEN.Common.AnimationNode anim in kf.Nodes)
            {
                if (anim.Target.CompareTo(nodeName) == 0)
                    return anim;
            }

            return null;
        }

        /// <summary>
        /// Linearly interpolates each node between the nearest frames that key it on either side of
        /// currentTime. It relies on the frames being sorted by TSec, as CaptureButton_Click keeps
        /// them.
        /// </summary>
        void CalculateSceneNodesPositions(double currentTime)
        {
            if (KeyFrameListBox.ItemsSource == null)
                return;

            ObservableCollection<SYROFEN.Common.KeyFrame> kfs = (ObservableCollection<SYROFEN.Common.KeyFrame>)KeyFrameListBox.ItemsSource;

            if (kfs.Count == 1)
                return;

            SceneNode[] nodes = new SceneNode[sceneNodes.Count];
            // The keys are copied first so the loop can assign dictionary values without
            // enumerating the dictionary it changes.
            sceneNodes.Keys.CopyTo(nodes, 0);

            foreach (SceneNode iter in nodes)
            {
                SYROFEN.Common.KeyFrame kf1 = null; // current key frame (preceding current key frame).
                SYROFEN.Common.KeyFrame kf2 = null; // next key frame.

                int idx = 0;
                // Walks back to the latest frame that keys this node strictly before currentTime;
                // if there is none, the loop ends at index 0 and the first frame becomes the
                // start.
                for (idx = kfs.Count - 1; idx > 0 ; idx--)
                {
                    if (IsKeyFrameContainsNode(kfs[idx], iter.Name) && kfs[idx].TSec < currentTime)
                        break;
                }
                kf1 = kfs[idx];

                idx++;
                for (; idx < kfs.Count; idx++)
                {
                    if (IsKeyFrameContainsNode(kfs[idx], iter.Name))
                        break;
                }

                // No later frame keys the node, so its working position stays as last set.
                if (idx == kfs.Count)
                    continue;

                kf2 = kfs[idx];

                // Fraction of the way from kf1 to kf2. Example: kf1 at 1.0 with X 0 and kf2 at 3.0
                // with X 10 at time 2.0 give 0.5, so X is 5. At a time equal to a frame's TSec,
                // the strict < makes that frame kf2, so the fraction is 1.
                double passedTime = (currentTime - kf1.TSec) / (kf2.TSec - kf1.TSec);

                SYROFEN.Common.AnimationNode anim1 = GetAnimationNodeFromKeyFrame(kf1, iter.Name); // current position.
                SYROFEN.Common.AnimationNode anim2 = GetAnimationNodeFromKeyFrame(kf2, iter.Name); // next position.

                Media3D.Vector3D step = Media3D.Vector3D.Subtract(new Media3D.Vector3D(anim2.X, anim2.Y, anim2.Z), new Media3D.Vector3D(anim1.X, anim1.Y, anim1.Z));
                // start + fraction × (end − start). The result replaces child 4 of the model's
                // Transform3DGroup, which this window uses as the translation slot, so the group
                // needs at least five children.
                sceneNodes[iter] = Media3D.Vector3D.Add(new Media3D.Vector3D(anim1.X, anim1.Y, anim1.Z), Media3D.Vector3D.Multiply(passedTime, step));
                // Nodes without a model keep only the working position.
                if (iter.Model3D != null)
                    (iter.Model3D.Transform as Media3D.Transform3DGroup).Children[4] = new Media3D.TranslateTransform3D(sceneNodes[iter]);
            }
        }

        void PlayButton_Click(object sender, RoutedEventArgs e)
        {
            // Repeated clicks do nothing while playing; the timer resumes from the current time
            // text.
            if (isAnimating)
                return;

            isAnimating = true;
            animationTimer.Start();
        }

        void PauseButton_Click(object sender, RoutedEventArgs e)
        {
            if (!isAnimating)
                return;

            isAnimating = false;
            animationTimer.Stop();
        }

        void CaptureButton_Click(object sender, RoutedEventArgs e)
        {
            // Pausing first stops the timer from moving the time while the frame is written.
            PauseButton_Click(null, null);

            SYROFEN.Common.KeyFrame kf = null;
            // Invalid time text counts as 0, the time whose positions the window then shows.
            double currentTime = 0.0;
            Double.TryParse(CurrentTimeTextBox.Text, out currentTime);
            ObservableCollection<SYROFEN.Common.KeyFrame> kfs = (ObservableCollection<SYROFEN.Common.KeyFrame>)KeyFrameListBox.ItemsSource;

            foreach (SYROFEN.Common.KeyFrame iter in kfs)
            {
                // Exact double equality: an existing frame is reused only when its TSec equals the
                // parsed time.
                if (iter.TSec == currentTime)
                {
                    kf = iter;
                    break;
                }
            }

            if(kf == null)
            {
                kf = new SYROFEN.Common.KeyFrame();
                kf.TSec = currentTime;

                // New frames are inserted in time order, which the searches rely on.
                int pos = 0;
                while (pos < kfs.Count && kfs[pos].TSec < currentTime)
                    pos++;
                kfs.Insert(pos, kf);
            }

            foreach(KeyValuePair<SceneNode, Media3D.Vector3D> iter in sceneNodes)
            {
                SYROFEN.Common.KeyFrame kf1 = null; // current key frame (preceding current key frame).

                int idx = 0;
                // A newly inserted frame has TSec equal to currentTime, so the strict < keeps it
                // out of this search.
                for (idx = kfs.Count - 1; idx > 0; idx--)
                {
                    if (IsKeyFrameContainsNode(kfs[idx], iter.Key.Name) && kfs[idx].TSec < currentTime)
                        break;
                }

                // Falls back to frame 0 when no earlier frame keys the node. Capturing at time 0
                // makes kf1 the same frame as kf.
                kf1 = kfs[idx];

                SYROFEN.Common.AnimationNode node = GetAnimationNodeFromKeyFrame(kf1, iter.Key.Name);
                bool isNewNode = false;

                // For a node not keyed before, the start entry takes the node's stored Translation
                // and is kept only if the node moved.
                if(node == null)
                {
                    node = new SYROFEN.Common.AnimationNode();
                    node.Target = iter.Key.Name;
                    node.X = iter.Key.Translation.X;
                    node.Y = iter.Key.Translation.Y;
                    node.Z = iter.Key.Translation.Z;
                    isNewNode = true;
                }

                // A node that this frame already holds is updated in place, so a frame never holds
                // a node twice.
                SYROFEN.Common.AnimationNode kfNode = GetAnimationNodeFromKeyFrame(kf, iter.Key.Name);
                // Otherwise, a new entry is added only when the working position differs from the
                // start value, so untouched nodes add nothing. Example: with frames at 0 and 2, a
                // node at (0,0,0) moved to (5,0,0) and captured at 1 puts (5,0,0) in the new frame
                // and (0,0,0) in frame 0.
                if (kfNode != null)
                {
                    kfNode.X = iter.Value.X;
                    kfNode.Y = iter.Value.Y;
                    kfNode.Z = iter.Value.Z;
                }
                else if (node.X != iter.Value.X || node.Y != iter.Value.Y || node.Z != iter.Value.Z)
                {
                    kfNode = new SYROFEN.Common.AnimationNode();
                    kfNode.Target = iter.Key.Name;
                    kfNode.X = iter.Value.X;
                    kfNode.Y = iter.Value.Y;
                    kfNode.Z = iter.Value.Z;

                    kf.Nodes.Add(kfNode);

                    // A node keyed for the first time also gets its original Translation written
                    // into kf1, giving interpolation a starting point, unless kf1 is this frame.
                    if (isNewNode && kf1 != kf)
                        kf1.Nodes.Add(node);
                }
            }
        }

        /// <summary>
        /// Focusing a time control pauses playback, so the next tick does not overwrite a typed or
        /// dragged time.
        /// </summary>
        void CurrentTimeTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            PauseButton_Click(null, null);
        }

        void EndTimeTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            PauseButton_Click(null, null);
        }

        void TimelineSlider_GotFocus(object sender, RoutedEventArgs e)
        {
            PauseButton_Click(null, null);
        }

        void DeleteKeyFrameButton_Click(object sender, RoutedEventArgs e)
        {
            if (KeyFrameListBox.SelectedItem == null)
                return;

            // The time-0 frame stays because each new set starts with one there, and the searches
            // fall back to index 0.
            if ((KeyFrameListBox.SelectedItem as SYROFEN.Common.KeyFrame).TSec == 0.0)
            {
                MessageBox.Show("Could not delete first animation key frame.", "Error", MessageBoxButton.OK, MessageBoxImage.Stop);
                return;
            }

            ObservableCollection<SYROFEN.Common.KeyFrame> kfs = KeyFrameListBox.ItemsSource as ObservableCollection<SYROFEN.Common.KeyFrame>;
            // Removes by SelectedIndex, the item's position in the ItemsSource collection.
            kfs.RemoveAt(KeyFrameListBox.SelectedIndex);
        }

        void AnimationSetListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The delete button and the key-frame editor are enabled together, and only while a
            // set is selected.
            DeleteButton.IsEnabled = (AnimationDataGroupBox.IsEnabled = (AnimationSetListBox.SelectedItem != null));
        }

        void KeyFrameListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DeleteKeyFrameButton.IsEnabled = (KeyFrameListBox.SelectedItem != null);
        }

        void AnimationDataGroupBox_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (AnimationDataGroupBox.DataContext == null)
                return;

            // The data context is cast to a name-to-frames pair; a context of any other type makes
            // the cast throw.
            KeyValuePair<string, ObservableCollection<SYROFEN.Common.KeyFrame>> kv = (KeyValuePair<string, ObservableCollection<SYROFEN.Common.KeyFrame>>)AnimationDataGroupBox.DataContext;

            if (kv.Value.Count <= 0)
                return;

            // Frames are kept in time order, so the last one gives the end time.
            SYROFEN.Common.KeyFrame lastKeyFrame = kv.Value[kv.Value.Count - 1];
            EndTimeTextBox.Text = lastKeyFrame.TSec.ToString();
        }

        void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            if (AnimationSetListBox.SelectedIndex < 0)
                return;

            KeyValuePair<string, ObservableCollection<SYROFEN.Common.KeyFrame>> obj = (KeyValuePair<string, ObservableCollection<SYROFEN.Common.KeyFrame>>)AnimationSetListBox.SelectedItem;
            Core.Instance.SceneData.Animations.Remove(obj.Key);
            
            // Clearing the data context and setting it back makes the bindings under LayoutRoot
            // read SceneData again; assigning the same object alone would not raise a change.
            LayoutRoot.DataContext = null;
            LayoutRoot.DataContext = Core.Instance.SceneData;
        }

        private void NewButton_Click(object sender, RoutedEventArgs e)
        {
            NewAnimationSetWindow nasw = new NewAnimationSetWindow();
            bool? result = nasw.ShowDialog();

            if(result.HasValue && result.Value)
            {
                // Reset temporary scene nodes.
                ResetSceneNodePositions();
                // Models and working positions go back to the stored Translation, so a new set
                // starts from the scene's own positions.
                sceneNodes.Clear();
                ResetTemporarySceneNode(Core.Instance.SceneData.Root);

                ObservableCollection<SYROFEN.Common.KeyFrame> kfs = new ObservableCollection<SYROFEN.Common.KeyFrame>();
                SYROFEN.Common.KeyFrame kf = new SYROFEN.Common.KeyFrame();
                // Each set starts with a frame at time 0, which cannot be deleted.
                kf.TSec = 0.0;
                kfs.Add(kf);

                Core.Instance.SceneData.Animations.Add(nasw.NameTextBox.Text, kfs);

                LayoutRoot.DataContext = null;
                LayoutRoot.DataContext = Core.Instance.SceneData;
            }
        }

        private void SceneNodeTreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            UpdateSceneNodePositionsDisplay();   
        }

        void UpdateSceneNodePositionsDisplay()
        {
            double x = 0, y = 0, z = 0;

            if (SceneNodeTreeView.SelectedItem != null)
            {
                // The indexer throws if the selected node has no entry.
                Media3D.Vector3D vec = sceneNodes[SceneNodeTreeView.SelectedItem as SceneNode];
                x = vec.X;
                y = vec.Y;
                z = vec.Z;
            }

            // ToString uses the current culture, the same culture Double.TryParse reads back in
            // PositionTextBox_TextChanged.
            XPosTextBox.Text = x.ToString();
            YPosTextBox.Text = y.ToString();
            ZPosTextBox.Text = z.ToString();
        }

        void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closing puts every model back to its stored Translation, so previewed positions do
            // not remain in the models.
            ResetSceneNodePositions();
        }

        void ResetSceneNodePositions()
        {
            foreach (SceneNode node in sceneNodes.Keys)
            {
                // Only the transform is reset; the working positions in sceneNodes are left
                // unchanged.
                if (node.Model3D != null)
                    (node.Model3D.Transform as Media3D.Transform3DGroup).Children[4] = new Media3D.TranslateTransform3D(node.Translation);
            }
        }

        void PositionTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (isAnimating || SceneNodeTreeView.SelectedItem == null)
                return;

            double x = 0, y = 0, z = 0;
            
            // All three boxes must parse; if any one fails, nothing changes.
            if (!Double.TryParse(XPosTextBox.Text, out x) || 
                !Double.TryParse(YPosTextBox.Text, out y) ||
                !Double.TryParse(ZPosTextBox.Text, out z))
            {
                MessageBox.Show("Invalid position", "Error", MessageBoxButton.OK, MessageBoxImage.Stop);
                return;
            }

            Media3D.Vector3D newPos = new Media3D.Vector3D(x, y, z);

            SceneNode node = SceneNodeTreeView.SelectedItem as SceneNode;
            // Only the working position and the model move; key frames change only when Capture is
            // pressed.
            sceneNodes[node] = newPos;
            if (node.Model3D != null)
                (node.Model3D.Transform as Media3D.Transform3DGroup).Children[4] = new Media3D.TranslateTransform3D(newPos);
        }
    }
}
