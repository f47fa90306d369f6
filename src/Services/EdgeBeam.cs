using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace Blenders.Services;

/// <summary>
///     La luz que recorre el borde redondeado de un panel: un trazo de halo y uno de núcleo
///     sobre un rectángulo redondeado, cada uno con un único tramo iluminado cuyo
///     desplazamiento se anima sin fin alrededor del perímetro.
/// </summary>
public sealed class EdgeBeam
{
    private const double CoreThickness = 1.5;
    private const double HaloThickness = 6;

    // Longitud del tramo iluminado (DIP) y su velocidad (DIP por segundo).
    private readonly double _length;
    private readonly double _speed;
    private readonly Rectangle _core;
    private readonly Rectangle _halo;

    public EdgeBeam(Brush core, Brush halo, double length, double speed)
    {
        _length = length;
        _speed = speed;
        _halo = new Rectangle { Stroke = halo, StrokeThickness = HaloThickness, Opacity = 0.5 };
        _core = new Rectangle { Stroke = core, StrokeThickness = CoreThickness };
        var layer = new Grid { IsHitTestVisible = false, Visibility = Visibility.Hidden };
        layer.Children.Add(_halo);
        layer.Children.Add(_core);
        Layer = layer;
    }

    /// <summary>Elemento que se añade al panel; no recibe el ratón.</summary>
    public UIElement Layer { get; }

    public bool IsRunning { get; private set; }

    public void Paint(Brush core, Brush halo)
    {
        _core.Stroke = core;
        _halo.Stroke = halo;
    }

    /// <summary>Arranca (o reinicia, tras un cambio de tamaño) la luz para ese tamaño y radio.</summary>
    public void Start(double width, double height, double radius)
    {
        radius = Math.Max(0, Math.Min(radius, Math.Min(width, height) / 2));
        var perimeter = Math.Max(2 * (width + height) - 8 * radius + 2 * Math.PI * radius, _length + 1);
        foreach (var stroke in new[] { _halo, _core })
        {
            var thickness = stroke.StrokeThickness;
            stroke.RadiusX = stroke.RadiusY = radius;
            // El patrón de trazos se mide en grosores de línea.
            stroke.StrokeDashArray = new DoubleCollection { _length / thickness, (perimeter - _length) / thickness };
            stroke.BeginAnimation(Shape.StrokeDashOffsetProperty, new DoubleAnimation(
                0, -perimeter / thickness, TimeSpan.FromSeconds(perimeter / _speed))
            {
                RepeatBehavior = RepeatBehavior.Forever
            });
        }

        Layer.Visibility = Visibility.Visible;
        IsRunning = true;
    }

    public void Stop()
    {
        _halo.BeginAnimation(Shape.StrokeDashOffsetProperty, null);
        _core.BeginAnimation(Shape.StrokeDashOffsetProperty, null);
        Layer.Visibility = Visibility.Hidden;
        IsRunning = false;
    }
}
