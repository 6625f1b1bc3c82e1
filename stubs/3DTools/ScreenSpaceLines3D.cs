// Stand-in for the 3DTools library's ScreenSpaceLines3D, which no package registry serves.
// It holds only the members the editor sets (Points, Color, Thickness) and draws each pair of
// points as a line segment: two crossed strips, Thickness scene units wide, in a flat colour.
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace _3DTools
{
    public class ScreenSpaceLines3D : ModelVisual3D
    {
        public static readonly DependencyProperty PointsProperty = DependencyProperty.Register(
            "Points", typeof(Point3DCollection), typeof(ScreenSpaceLines3D),
            new PropertyMetadata(null, OnLinePropertyChanged));

        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register(
            "Color", typeof(Color), typeof(ScreenSpaceLines3D),
            new PropertyMetadata(Colors.White, OnLinePropertyChanged));

        public static readonly DependencyProperty ThicknessProperty = DependencyProperty.Register(
            "Thickness", typeof(double), typeof(ScreenSpaceLines3D),
            new PropertyMetadata(1.0, OnLinePropertyChanged));

        public Point3DCollection Points
        {
            get { return (Point3DCollection)GetValue(PointsProperty); }
            set { SetValue(PointsProperty, value); }
        }

        public Color Color
        {
            get { return (Color)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        public double Thickness
        {
            get { return (double)GetValue(ThicknessProperty); }
            set { SetValue(ThicknessProperty, value); }
        }

        // Also called when an item of Points is replaced in place, since a change inside a
        // Freezable value notifies the property that holds it.
        private static void OnLinePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ScreenSpaceLines3D)d).Redraw();
        }

        private void Redraw()
        {
            MeshGeometry3D mesh = new MeshGeometry3D();
            Point3DCollection points = Points;

            for (int i = 0; points != null && i + 1 < points.Count; i += 2)
            {
                Vector3D direction = points[i + 1] - points[i];
                Vector3D side = Vector3D.CrossProduct(direction, new Vector3D(0.0, 0.0, 1.0));
                if (side.LengthSquared == 0.0)
                    side = Vector3D.CrossProduct(direction, new Vector3D(0.0, 1.0, 0.0));
                Vector3D up = Vector3D.CrossProduct(direction, side);
                if (up.LengthSquared == 0.0)
                    continue;

                side.Normalize();
                up.Normalize();
                AddStrip(mesh, points[i], points[i + 1], side * (Thickness / 2.0));
                AddStrip(mesh, points[i], points[i + 1], up * (Thickness / 2.0));
            }

            // Black diffuse hides what lies behind, and the emissive colour is added on top, so
            // the line keeps its colour whatever the lights.
            MaterialGroup material = new MaterialGroup();
            material.Children.Add(new DiffuseMaterial(Brushes.Black));
            material.Children.Add(new EmissiveMaterial(new SolidColorBrush(Color)));
            Content = new GeometryModel3D(mesh, material) { BackMaterial = material };
        }

        private static void AddStrip(MeshGeometry3D mesh, Point3D start, Point3D end, Vector3D offset)
        {
            int first = mesh.Positions.Count;
            mesh.Positions.Add(start - offset);
            mesh.Positions.Add(start + offset);
            mesh.Positions.Add(end + offset);
            mesh.Positions.Add(end - offset);
            foreach (int index in new[] { 0, 1, 2, 0, 2, 3 })
                mesh.TriangleIndices.Add(first + index);
        }
    }
}
