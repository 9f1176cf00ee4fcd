/*
 * Runs a camera barcode scan: while the page is shown, detection is on and the screen stays awake;
 * the first non-empty value is shown, raised through BarkodOkundu, and the page is popped.
 */
namespace MideTra.Pages;

using global::System;
using global::System.Linq;
using global::Microsoft.Maui;
using global::Microsoft.Maui.ApplicationModel;
using global::Microsoft.Maui.Controls;
using global::Microsoft.Maui.Devices;
using global::ZXing.Net.Maui;

public partial class BarkodOkumaPage : global::Microsoft.Maui.Controls.ContentPage
{
	private BoxView RedLine;

	public event Action<string> BarkodOkundu;

	public BarkodOkumaPage()
	{
		InitializeComponent();
		SetOrientation();
	}

	private void SetOrientation()
	{
		// Removing first keeps one handler attached, since the constructor and OnAppearing both
		// call this.
		DeviceDisplay.MainDisplayInfoChanged -= OnMainDisplayInfoChanged;
		DeviceDisplay.MainDisplayInfoChanged += OnMainDisplayInfoChanged;
		DeviceDisplay.KeepScreenOn = true;
		SetRedLine();
	}

	private void OnMainDisplayInfoChanged(object sender, DisplayInfoChangedEventArgs e)
	{
		if (e.DisplayInfo.Orientation == DisplayOrientation.Landscape)
		{
			SetRedLine();
		}
	}

	private void SetRedLine()
	{
		// Does nothing while RedLine is null; otherwise centers it and loops it to the bottom and
		// back up, 1000 ms each way.
		if (RedLine == null)
		{
			return;
		}

		RedLine.TranslationX = Width / 2 - RedLine.Width / 2;
		RedLine.TranslationY = Height / 2 - RedLine.Height / 2;

		Device.BeginInvokeOnMainThread(async () =>
		{
			while (true)
			{
				await RedLine.TranslateTo(RedLine.TranslationX, Height - RedLine.Height, 1000, Easing.Linear);
				await RedLine.TranslateTo(RedLine.TranslationX, 0, 1000, Easing.Linear);
			}
		});
	}

	private void OnBarcodeDetected(object sender, BarcodeDetectionEventArgs e)
	{
		string barkod = e.Results.FirstOrDefault()?.Value;
		if (!string.IsNullOrEmpty(barkod))
		{
			MainThread.BeginInvokeOnMainThread(async () =>
			{
				// The first queued callback clears IsDetecting before awaiting, so later ones
				// return here and the event fires once.
				if (!cameraBarcodeReaderView.IsDetecting)
				{
					return;
				}

				BarkodSonucLabel.Text = barkod;
				BarkodOkundu?.Invoke(barkod);
				cameraBarcodeReaderView.IsDetecting = false;
				await Navigation.PopAsync();
			});
		}
	}

	protected override void OnAppearing()
	{
		base.OnAppearing();
		SetOrientation();
		cameraBarcodeReaderView.IsDetecting = true;
	}

	protected override void OnDisappearing()
	{
		base.OnDisappearing();
		// Undoes what OnAppearing and SetOrientation set so nothing outlives the page.
		cameraBarcodeReaderView.IsDetecting = false;
		DeviceDisplay.MainDisplayInfoChanged -= OnMainDisplayInfoChanged;
		DeviceDisplay.KeepScreenOn = false;
	}
}
