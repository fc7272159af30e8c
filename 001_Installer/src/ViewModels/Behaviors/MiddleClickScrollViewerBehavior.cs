/*
 * Adds middle-button auto-scrolling to a ScrollViewer. Pressing the middle button sets an anchor
 * point, moving the mouse sets a displacement from it, and one 100 ms timer per visible scroll bar
 * scrolls by that displacement on each tick. Releasing the button disposes the timers and clears
 * the anchor and cursor. The timers fire on worker threads, so each tick is passed to the UI
 * dispatcher. When the associated element is not a ScrollViewer, the handlers return without
 * acting.
 */
using System;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Installer.Models.Extensions;
using Microsoft.Xaml.Behaviors;
using Application = System.Windows.Application;
using Timer = System.Timers.Timer;

namespace Installer.ViewModels.Behaviors;

public class MiddleClickScrollViewerBehavior : Behavior<FrameworkElement>, IDisposable
{
    private ScrollViewer?     _scrollViewer;
    private Point?            _anchorPoint;
    private Vector            _offsetFromAnchor;
    private Timer? _horizontalTimer;
    private Timer? _verticalTimer;
    private bool   _disposedValue;

    /// <summary>
    /// Created lazily on first read. Assigning a new timer disposes the previous one, so each
    /// middle press replaces the timer instead of adding another.
    /// </summary>
    private Timer HorizontalTimer
    {
        get => _horizontalTimer ??= new Timer { Interval = 100 };
        set
        {
            _horizontalTimer?.Dispose();
            _horizontalTimer = value;
        }
    }

    private Timer VerticalTimer
    {
        get => _verticalTimer ??= new Timer { Interval = 100 };
        set
        {
            _verticalTimer?.Dispose();
            _verticalTimer = value;
        }
    }

    protected override void OnAttached()
    {
        base.OnAttached();
        _scrollViewer             =  AssociatedObject as ScrollViewer;
        AssociatedObject.MouseDown += OnMouseDown;
        AssociatedObject.MouseUp   += OnMouseUp;
        AssociatedObject.MouseMove += OnMouseMove;
    }

    protected override void OnDetaching()
    {
        AssociatedObject.MouseDown -= OnMouseDown;
        AssociatedObject.MouseUp   -= OnMouseUp;
        AssociatedObject.MouseMove -= OnMouseMove;
        _scrollViewer              =  null;
        base.OnDetaching();
    }

    /// <summary>
    /// Only an axis whose scroll bar is visible at press time gets a timer. The displacement is
    /// reset, so no scrolling happens until the mouse moves.
    /// </summary>
    protected void OnMouseDown(object                       sender,
                               System.Windows.Input.MouseButtonEventArgs e)
    {
        if (e == null || _scrollViewer == null) return;

        if (e.MouseDevice.MiddleButton != MouseButtonState.Pressed) return;
        _anchorPoint      = e.MouseDevice.GetPosition(_scrollViewer);
        _offsetFromAnchor = default;

        if (_scrollViewer.ComputedHorizontalScrollBarVisibility == Visibility.Visible)
        {
            HorizontalTimer          =  new Timer { Interval = 100 };
            HorizontalTimer.Elapsed += ScrollTickX;
            HorizontalTimer.Enabled =  true;
        }

        if (_scrollViewer.ComputedVerticalScrollBarVisibility == Visibility.Visible)
        {
            VerticalTimer          =  new Timer { Interval = 100 };
            VerticalTimer.Elapsed += ScrollTickY;
            VerticalTimer.Enabled =  true;
        }
    }

    protected void OnMouseUp(object                       sender,
                             System.Windows.Input.MouseButtonEventArgs e)
    {
        // The timers are disposed but stay in their fields; clearing the anchor is what makes
        // OnMouseMove return early afterwards.
        if (e != null && e.MouseDevice.MiddleButton == MouseButtonState.Released)
        {
            _horizontalTimer?.Dispose();
            _verticalTimer?.Dispose();

            if (_scrollViewer != null)
            {
                _anchorPoint       = null;
                _scrollViewer.Cursor = null;
            }
        }
    }

    protected void OnMouseMove(object                sender,
                               MouseEventArgs e)
    {
        if (e == null || _scrollViewer == null || _anchorPoint is not { } point) return;

        // The offset is anchor minus cursor. With anchor (100,100) and cursor (100,140) it is
        // (0,-40), which shows the ScrollS cursor and raises the vertical offset by 40 on each
        // tick.
        _offsetFromAnchor = point - e.MouseDevice.GetPosition(_scrollViewer);

        if (_horizontalTimer != null)
        {
            // The cursor shows the direction of travel; when both axes have moved, the vertical
            // cursor is set last and wins.
            if (_offsetFromAnchor.X > 0) _scrollViewer.Cursor = Cursors.ScrollW;
            else if (_offsetFromAnchor.X < 0) _scrollViewer.Cursor = Cursors.ScrollE;
        }

        if (_verticalTimer != null)
        {
            if (_offsetFromAnchor.Y > 0) _scrollViewer.Cursor = Cursors.ScrollN;
            if (_offsetFromAnchor.Y < 0) _scrollViewer.Cursor = Cursors.ScrollS;
        }
    }

    protected virtual void Dispose(bool disposing)
    {
        if (!_disposedValue)
        {
            if (disposing)
            {
                HorizontalTimer?.Dispose();
                VerticalTimer?.Dispose();
            }

            _disposedValue = true;
        }
    }

    private void ScrollTickX(object?              sender,
                             ElapsedEventArgs e)
    {
        // Subtracting the offset scrolls toward the cursor: a positive X, with the cursor left of
        // the anchor, lowers the horizontal offset.
        Application.Current?.Dispatcher.InvokeIfRequired(() => _scrollViewer?.ScrollToHorizontalOffset(_scrollViewer.HorizontalOffset - _offsetFromAnchor.X));
    }

    private void ScrollTickY(object?              sender,
                             ElapsedEventArgs e)
    {
        Application.Current?.Dispatcher.InvokeIfRequired(() => _scrollViewer?.ScrollToVerticalOffset(_scrollViewer.VerticalOffset - _offsetFromAnchor.Y));
    }

    #region IDisposable Members

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    #endregion
}
