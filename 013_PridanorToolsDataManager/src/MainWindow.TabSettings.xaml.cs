/*
 * Code-behind for the main window that handles tab header appearance, the prompt to reset the
 * receiver after a download, the web portal panel, the connection to the support server, saving
 * and restoring per-tab layout in XML, and several menu click handlers. The settings methods come
 * in Restore/Save pairs, and each pair shares one child element name under the window-settings
 * element passed in. Save creates that child if it is missing, so repeated saves update one
 * element rather than adding copies. Restore leaves the controls unchanged when the child or an
 * optional attribute is missing. Most handlers catch every exception, log it with
 * AddSessionLogEntrySync and report it through FireMessage("DoShowUnhandledException") instead of
 * rethrowing it.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Runtime;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Xml;
using Microsoft.Win32;
using Pridanor.Client.Common;
using Pridanor.Common;


namespace Pridanor.Tools.DataManager
{
	public partial class MainWindow : Window
	{
		#region Tab Methods

		/// <summary>
		/// Maps a tab-appearance setting string to the visibility of the image and text parts of
		/// every tab header. For example, "ImageOnly" shows the images and collapses the text, so
		/// the headers show only icons. Any other string, including null, falls to the default
		/// branch and changes nothing, so the headers keep their current visibility.
		/// </summary>
		private void DoChangeTabAppearance(string tabAppearance)
		{
			// A C# string switch compares ordinally and is case-sensitive, so "imageonly" is not
			// matched and reaches the default branch.
			switch (tabAppearance)
			{
				case "ImageAndText":
					{
						DoSetVisibilityOfTabImages(Visibility.Visible);
						DoSetVisibilityOfTabText(Visibility.Visible);
						break;
					}
				case "ImageOnly":
					{
						DoSetVisibilityOfTabImages(Visibility.Visible);
						DoSetVisibilityOfTabText(Visibility.Collapsed);
						break;
					}
				case "TextOnly":
					{
						DoSetVisibilityOfTabImages(Visibility.Collapsed);
						DoSetVisibilityOfTabText(Visibility.Visible);
						break;
					}
				default:
					{
						break;
					}
			}
		}

		/// <summary>
		/// Applies one visibility to all eleven tab header images. A new tab must be added here and
		/// in DoSetVisibilityOfTabText, or its header will not follow the appearance setting.
		/// Collapsed, unlike Hidden, also removes the element from layout, so the header shrinks.
		/// </summary>
		private void DoSetVisibilityOfTabImages(Visibility visibility)
		{
			this.m_ctrlHomeTabImage.Visibility = visibility;
			this.m_ctrlSuccessReportTabImage.Visibility = visibility;
			this.m_ctrlGlucoseTrendTabImage.Visibility = visibility;
			this.m_ctrlPatternTabImage.Visibility = visibility;
			this.m_ctrlHourlyStatsTabImage.Visibility = visibility;
			this.m_ctrlHourlyTrendTabImage.Visibility = visibility;
			this.m_ctrlGlucoseDistributionTabImage.Visibility = visibility;
			this.m_ctrlDailyStatsTabImage.Visibility = visibility;
			this.m_ctrlPatientsTabImage.Visibility = visibility;
			this.m_ctrlA1cRecordsTabImage.Visibility = visibility;
			this.m_ctrlOptionsTabImage.Visibility = visibility;
		}

		/// <summary>
		/// Text counterpart of DoSetVisibilityOfTabImages, covering the same eleven tabs. Keep the
		/// two lists matched.
		/// </summary>
		private void DoSetVisibilityOfTabText(Visibility visibility)
		{
			this.m_ctrlHomeTabText.Visibility = visibility;
			this.m_ctrlSuccessReportTabText.Visibility = visibility;
			this.m_ctrlGlucoseTrendTabText.Visibility = visibility;
			this.m_ctrlPatternTabText.Visibility = visibility;
			this.m_ctrlHourlyStatsTabText.Visibility = visibility;
			this.m_ctrlHourlyTrendTabText.Visibility = visibility;
			this.m_ctrlGlucoseDistributionTabText.Visibility = visibility;
			this.m_ctrlDailyStatsTabText.Visibility = visibility;
			this.m_ctrlPatientsTabText.Visibility = visibility;
			this.m_ctrlA1cRecordsTabText.Visibility = visibility;
			this.m_ctrlOptionsTabText.Visibility = visibility;
		}

		#endregion
		#region ReceiverImportCompletePrompt Methods

		/// <summary>
		/// Runs only when Program.IsPromptForResetAfterDownload is set. When the flag is off,
		/// nothing is logged or shown.
		/// </summary>
		private void DoPromptForReceiverResetAfterDownload()
		{
			if (Program.IsPromptForResetAfterDownload)
			{
				try
				{
					#region Function Trace

					ProgramContext.Current.AddSessionLogEntry(TraceTitle);

					#endregion
					#region String Resources

					string question = Program.ResourceLookup(ResourceKeyTypes.CommonMessage_ReuseAndResetPrompt);
					string caption = Program.ResourceLookup(ResourceKeyTypes.CommonMessage_ReuseAndResetPromptTitle);

					// MessageBoxResult.No is passed as the default result, and only an explicit
					// Yes below opens the reset tool.
					MessageBoxResult result = MessageWindow.Show((Window)this, question, caption, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);

					#endregion

					// Any result other than Yes, including a dialog closed some other way, is
					// logged as a NO answer.
					if (result == MessageBoxResult.Yes)
					{
						ProgramContext.Current.AddSessionLogEntry("Operator responded YES to prompt about Receiver Reset after download.");
						this.DoOpenResetReceiverToolWindow();
					}
					else
					{
						ProgramContext.Current.AddSessionLogEntry("Operator responded NO to prompt about Receiver Reset after download.");
					}
				}
				catch (Exception ex)
				{
					#region Exception and Trace

					// The exception is logged synchronously and reported to the operator. It is
					// not rethrown, so the caller continues normally.
					ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Exception, ex.ToString()));

					// Display message
					FireMessage("DoShowUnhandledException", ex.Message);

					#endregion
				}
			}
		}

		#endregion
		#region WebPortal Methods

		/// <summary>
		/// Shows the web portal panel only when display is enabled, a culture-specific URL can be
		/// built, and a test fetch of that URL returns a non-empty body. In every other case the
		/// border and the browser are collapsed.
		/// </summary>
		private void DoUpdateWebPortal()
		{
			bool isSuccess = false;

			if (Program.IsDisplayWebPortal)
			{
				// Check for load success
				try
				{
					// DoAppendCultureToUrl can return null. The panel then stays hidden because
					// isSuccess is still false.
					Uri uri = DoAppendCultureToUrl(Program.WebPortalUrl);
					if (uri != null)
					{
						if (DoTestWebPage(uri))
						{
							// Source is assigned only after the test fetch succeeds, so the
							// browser never navigates to a page that failed the check.
							this.m_ctrlWebPortalBrowser.Source = uri;
							isSuccess = true;
						}
					}
				}
				catch (Exception ex)
				{
					#region Exception and Trace

					ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Exception, ex.ToString()));

					#endregion
				}
			}

			// This runs outside the try, so an exception thrown above still leads to the collapsed
			// branch with isSuccess false.
			if (isSuccess)
			{
				this.m_ctrlWebPortalBorder.Visibility = Visibility.Visible;
				// Stretch lets the visible portal fill the available width. The collapsed branch
				// resets it to Left.
				this.m_ctrlWebPortalBorder.HorizontalAlignment = HorizontalAlignment.Stretch;
				this.m_ctrlWebPortalBrowser.Visibility = Visibility.Visible;
			}
			else
			{
				this.m_ctrlWebPortalBorder.Visibility = Visibility.Collapsed;
				this.m_ctrlWebPortalBorder.HorizontalAlignment = HorizontalAlignment.Left;
				this.m_ctrlWebPortalBrowser.Visibility = Visibility.Collapsed;
			}
		}

		/// <summary>
		/// Fetches the page synchronously with WebRequest and returns true only if the body, read
		/// as text, is non-empty. The call waits for the whole response. Any exception, such as a
		/// name lookup failure, a timeout or the WebException that GetResponse throws for an HTTP
		/// error status, is logged and gives false.
		/// </summary>
		private static bool DoTestWebPage(Uri uri)
		{
			bool result = false;

			try
			{
				WebRequest webRequest = WebRequest.Create(uri);

				// The nested using blocks dispose the reader, the stream and the response in turn,
				// including when reading throws.
				using (WebResponse webResponse = webRequest.GetResponse())
				{
					using (Stream stream = webResponse.GetResponseStream())
					{
						using (StreamReader reader = new StreamReader(stream))
						{
							string content = reader.ReadToEnd();
							// A response whose body is empty, such as a zero-length body, counts
							// as a failed test.
							if (!string.IsNullOrEmpty(content))
							{
								result = true;
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				#region Exception and Trace

				ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Exception, ex.ToString()));

				#endregion
			}

			return result;
		}

		#endregion
		#region Support Utilities

		/// <returns>
		/// bool for success
		/// </returns>
		/// <remarks>
		/// Server context stored in <see cref="Program.SupportServerContext"/>.
		/// </remarks>
		private bool DoEstablishConnectionToPridaNorSupport()
		{
			// The result becomes true only when Program.SupportServerContext is non-null after the
			// login attempt. The login's own return value only chooses which error message is
			// shown. If the login returns true but no context exists, the feature-unavailable
			// message appears. If it returns false, the check-your-internet message appears.
			bool result = false;

			try
			{
				// The wait cursor covers the blocking login call. It is cleared right after the
				// call and again in finally, so an exception cannot leave the wait cursor in
				// place.
				Mouse.OverrideCursor = Cursors.Wait;
				bool supportLoginRes = Program.SupportServerLogin();
				Mouse.OverrideCursor = null;

				// Success is judged by the stored context, not by supportLoginRes, because the two
				// can disagree as described above.
				if (Program.SupportServerContext == null)
				{
					if (supportLoginRes)
					{
						// The session log gets a fixed English message, while the dialog uses
						// localized resource keys for its text and title.
						ProgramContext.Current.AddSessionLogEntry(
								"Unable to connect to Pridanor Product Support.\r\nThis feature is not available at this time.  Please contact Pridanor Product Support by e-mail or phone for assistance. 1-800-555-0100");

						MessageWindow.Show((Window)this, ResourceKeyTypes.CommonMessage_FeatureNotAvailableContactTechSupport, ResourceKeyTypes.CommonMessage_UnableToConnectTechSupport, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.None);
					}
					else
					{
						ProgramContext.Current.AddSessionLogEntry(
							"Unable to connect to Pridanor Product Support.\r\nPlease ensure that an internet connection is working properly.  If the problem continues, please contact Pridanor Product Support by e-mail or phone for assistance. 1-800-555-0100");
						MessageWindow.Show((Window)this, ResourceKeyTypes.CommonMessage_EnsureInternetConnection, ResourceKeyTypes.CommonMessage_UnableToConnectTechSupport, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.None);
					}
				}
				else
				{
					result = true;
				}
			}
			catch (Exception ex)
			{
				#region Exception and Trace

				ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Exception, ex.ToString()));

				// Display message
				FireMessage("DoShowUnhandledException", ex.Message);

				#endregion
			}
			finally
			{
				// Repeats the reset so that every exit path, including a throw from
				// SupportServerLogin, restores the normal cursor.
				Mouse.OverrideCursor = null;
			}

			return result;
		}

		#endregion

		#region Window Settings (private methods)

		/// <summary>
		/// Looks up the direct child element by name. The "as XmlElement" cast gives null when the
		/// node is missing, and XObject wraps that null, which IsNotNull then guards. If the
		/// attribute is missing, the period option keeps its current selection.
		/// </summary>
		private void DoRestoreSuccessReportTabSettings(XObject xWindowSettings)
		{
			XObject xTabSettings = new XObject(xWindowSettings.Element.SelectSingleNode("SuccessReportTabSettings") as XmlElement);

			if (xTabSettings.IsNotNull())
			{
				if (xTabSettings.HasAttribute("ReportPeriodSelectedIndex"))
				{
					m_ctrlSuccessReportPeriodOption.SelectedIndex = xTabSettings.GetAttribute<int>("ReportPeriodSelectedIndex");
				}
			}
		}

		/// <summary>
		/// Finds or creates the tab element, so the first save appends it and later saves overwrite
		/// the same attribute. The stored value is whatever SelectedIndex holds, including -1 when
		/// nothing is selected.
		/// </summary>
		private void DoSaveSuccessReportTabSettings(XObject xWindowSettings)
		{
			XObject xTabSettings = new XObject(xWindowSettings.Element.SelectSingleNode("SuccessReportTabSettings") as XmlElement);

			if (xTabSettings.IsNull())
			{
				xTabSettings = new XObject("SuccessReportTabSettings", xWindowSettings.Element.OwnerDocument);
				xWindowSettings.Element.AppendChild(xTabSettings.Element);
			}

			xTabSettings.SetAttribute("ReportPeriodSelectedIndex", m_ctrlSuccessReportPeriodOption.SelectedIndex);
		}

		/// <summary>
		/// CurrentViewSize is read without a HasAttribute check. The int is boxed and assigned to
		/// SelectedItem, so it selects an entry only if the combo's items contain an equal int.
		/// </summary>
		private void DoRestoreGlucoseTrendTabSettings(XObject xWindowSettings)
		{
			XObject xTabSettings = new XObject(xWindowSettings.Element.SelectSingleNode("GlucoseTrendTabSettings") as XmlElement);

			if (xTabSettings.IsNotNull())
			{
				m_ctrlGlucoseTrendViewSize.SelectedItem = xTabSettings.GetAttribute<int>("CurrentViewSize");

				if (xTabSettings.HasAttribute("IsChartUsingDisplayTime"))
				{
					// The display-time flag goes to the state object, and the checkbox gets its
					// inverse because the checkbox means "ignore adjustments". A stored true
					// leaves the checkbox unchecked, and a stored false checks it.
					m_glucoseTrendState.IsChartUsingDisplayTime = xTabSettings.GetAttribute<bool>("IsChartUsingDisplayTime");
					m_ctrlGlucoseTrendIgnoreDisplayTimeAdjustments.IsChecked = !m_glucoseTrendState.IsChartUsingDisplayTime;
				}
			}
		}

		/// <summary>
		/// Values come from m_glucoseTrendState, not from the controls, so the state must already
		/// reflect the view-size combo and the checkbox when this runs.
		/// </summary>
		private void DoSaveGlucoseTrendTabSettings(XObject xWindowSettings)
		{
			XObject xTabSettings = new XObject(xWindowSettings.Element.SelectSingleNode("GlucoseTrendTabSettings") as XmlElement);

			if (xTabSettings.IsNull())
			{
				xTabSettings = new XObject("GlucoseTrendTabSettings", xWindowSettings.Element.OwnerDocument);
				xWindowSettings.Element.AppendChild(xTabSettings.Element);
			}

			xTabSettings.SetAttribute("CurrentViewSize", m_glucoseTrendState.CurrentViewSize);
			xTabSettings.SetAttribute("IsChartUsingDisplayTime", m_glucoseTrendState.IsChartUsingDisplayTime);
		}

		/// <summary>
		/// Restores only the view size. The same SelectedItem matching applies as in the glucose
		/// trend restore.
		/// </summary>
		private void DoRestorePatternTabSettings(XObject xWindowSettings)
		{
			XObject xTabSettings = new XObject(xWindowSettings.Element.SelectSingleNode("PatternTabSettings") as XmlElement);

			if (xTabSettings.IsNotNull())
			{
				m_ctrlPatternViewSize.SelectedItem = xTabSettings.GetAttribute<int>("CurrentViewSize");
			}
		}

		/// <summary>
		/// Writes the pattern view size from m_patternState into its own element, creating the
		/// element on first save.
		/// </summary>
		private void DoSavePatternTabSettings(XObject xWindowSettings)
		{
			XObject xTabSettings = new XObject(xWindowSettings.Element.SelectSingleNode("PatternTabSettings") as XmlElement);

			if (xTabSettings.IsNull())
			{
				xTabSettings = new XObject("PatternTabSettings", xWindowSettings.Element.OwnerDocument);
				xWindowSettings.Element.AppendChild(xTabSettings.Element);
			}

			xTabSettings.SetAttribute("CurrentViewSize", m_patternState.CurrentViewSize);
		}

		/// <summary>
		/// Row heights are stored as invariant-culture GridLength strings, so pixel, Auto and star
		/// sizes round-trip. For example, "2*" restores a star row of weight 2, "Auto" restores
		/// auto sizing and "150" restores 150 pixels. Because the culture is invariant, a value
		/// such as "1.5*" parses the same under a comma-decimal locale.
		/// </summary>
		private void DoRestoreHourlyTrendModalDayTabSettings(XObject xWindowSettings)
		{
			XObject xTabSettings = new XObject(xWindowSettings.Element.SelectSingleNode("HourlyTrendModalDayTabSettings") as XmlElement);

			if (xTabSettings.IsNotNull())
			{
				m_ctrlHourlyTrendViewSize.SelectedItem = xTabSettings.GetAttribute<int>("CurrentViewSize");

				GridLengthConverter gridLengthConverter = new GridLengthConverter();

				if (xTabSettings.HasAttribute("ChartRowHeight"))
				{
					// Each height is optional, so a file saved before that attribute existed
					// leaves the row's current height unchanged.
					m_ctrlHourlyTrendChartRow.Height = (GridLength)gridLengthConverter.ConvertFromInvariantString(xTabSettings.GetAttribute<string>("ChartRowHeight"));
				}

				if (xTabSettings.HasAttribute("TableRowHeight"))
				{
					m_ctrlHourlyTrendTableRow.Height = (GridLength)gridLengthConverter.ConvertFromInvariantString(xTabSettings.GetAttribute<string>("TableRowHeight"));
				}
			}
		}

		/// <summary>
		/// Both row heights are written on every save, whatever their sizing type. Restore reads
		/// them back with the same converter.
		/// </summary>
		private void DoSaveHourlyTrendModalDayTabSettings(XObject xWindowSettings)
		{
			XObject xTabSettings = new XObject(xWindowSettings.Element.SelectSingleNode("HourlyTrendModalDayTabSettings") as XmlElement);

			if (xTabSettings.IsNull())
			{
				xTabSettings = new XObject("HourlyTrendModalDayTabSettings", xWindowSettings.Element.OwnerDocument);
				xWindowSettings.Element.AppendChild(xTabSettings.Element);
			}

			xTabSettings.SetAttribute("CurrentViewSize", m_hourlyTrendState.CurrentViewSize);

			GridLengthConverter gridLengthConverter = new GridLengthConverter();

			xTabSettings.SetAttribute("ChartRowHeight", gridLengthConverter.ConvertToInvariantString(m_ctrlHourlyTrendChartRow.Height));
			xTabSettings.SetAttribute("TableRowHeight", gridLengthConverter.ConvertToInvariantString(m_ctrlHourlyTrendTableRow.Height));
		}

		/// <summary>
		/// Same scheme as the hourly trend tab but with its own element and rows, so the two tabs
		/// keep independent splitter positions.
		/// </summary>
		private void DoRestoreHourlyStatsModalDayTabSettings(XObject xWindowSettings)
		{
			XObject xTabSettings = new XObject(xWindowSettings.Element.SelectSingleNode("HourlyStatsModalDayTabSettings") as XmlElement);

			if (xTabSettings.IsNotNull())
			{
				m_ctrlHourlyStatsViewSize.SelectedItem = xTabSettings.GetAttribute<int>("CurrentViewSize");

				GridLengthConverter gridLengthConverter = new GridLengthConverter();

				if (xTabSettings.HasAttribute("ChartRowHeight"))
				{
					m_ctrlHourlyStatsChartRow.Height = (GridLength)gridLengthConverter.ConvertFromInvariantString(xTabSettings.GetAttribute<string>("ChartRowHeight"));
				}

				if (xTabSettings.HasAttribute("TableRowHeight"))
				{
					m_ctrlHourlyStatsTableRow.Height = (GridLength)gridLengthConverter.ConvertFromInvariantString(xTabSettings.GetAttribute<string>("TableRowHeight"));
				}
			}
		}

		/// <summary>
		/// Mirrors DoSaveHourlyTrendModalDayTabSettings for the hourly stats state and rows.
		/// </summary>
		private void DoSaveHourlyStatsModalDayTabSettings(XObject xWindowSettings)
		{
			XObject xTabSettings = new XObject(xWindowSettings.Element.SelectSingleNode("HourlyStatsModalDayTabSettings") as XmlElement);

			if (xTabSettings.IsNull())
			{
				xTabSettings = new XObject("HourlyStatsModalDayTabSettings", xWindowSettings.Element.OwnerDocument);
				xWindowSettings.Element.AppendChild(xTabSettings.Element);
			}

			xTabSettings.SetAttribute("CurrentViewSize", m_hourlyStatsState.CurrentViewSize);

			GridLengthConverter gridLengthConverter = new GridLengthConverter();

			xTabSettings.SetAttribute("ChartRowHeight", gridLengthConverter.ConvertToInvariantString(m_ctrlHourlyStatsChartRow.Height));
			xTabSettings.SetAttribute("TableRowHeight", gridLengthConverter.ConvertToInvariantString(m_ctrlHourlyStatsTableRow.Height));
		}


		/// <summary>
		/// Restores the widths of the pie column and the histogram column from invariant GridLength
		/// strings. A star pair such as "1*" and "2*" gives the histogram twice the pie's share of
		/// the width.
		/// </summary>
		private void DoRestoreGlucoseDistributionTabSettings(XObject xWindowSettings)
		{
			XObject xTabSettings = new XObject(xWindowSettings.Element.SelectSingleNode("GlucoseDistributionTabSettings") as XmlElement);

			if (xTabSettings.IsNotNull())
			{
				m_ctrlDistributionViewSize.SelectedItem = xTabSettings.GetAttribute<int>("CurrentViewSize");

				GridLengthConverter gridLengthConverter = new GridLengthConverter();

				if (xTabSettings.HasAttribute("PieGridColumnWidth"))
				{
					m_ctrlGlucoseDistributionPieGridColumn.Width = (GridLength)gridLengthConverter.ConvertFromInvariantString(xTabSettings.GetAttribute<string>("PieGridColumnWidth"));
				}

				if (xTabSettings.HasAttribute("HistogramGridColumnWidth"))
				{
					m_ctrlGlucoseDistributionHistogramGridColumn.Width = (GridLength)gridLengthConverter.ConvertFromInvariantString(xTabSettings.GetAttribute<string>("HistogramGridColumnWidth"));
				}
			}
		}

		/// <summary>
		/// Writes both column widths on every save, in the invariant format that the restore
		/// expects.
		/// </summary>
		private void DoSaveGlucoseDistributionTabSettings(XObject xWindowSettings)
		{
			XObject xTabSettings = new XObject(xWindowSettings.Element.SelectSingleNode("GlucoseDistributionTabSettings") as XmlElement);

			if (xTabSettings.IsNull())
			{
				xTabSettings = new XObject("GlucoseDistributionTabSettings", xWindowSettings.Element.OwnerDocument);
				xWindowSettings.Element.AppendChild(xTabSettings.Element);
			}

			xTabSettings.SetAttribute("CurrentViewSize", m_glucoseDistributionState.CurrentViewSize);

			GridLengthConverter gridLengthConverter = new GridLengthConverter();

			xTabSettings.SetAttribute("PieGridColumnWidth", gridLengthConverter.ConvertToInvariantString(m_ctrlGlucoseDistributionPieGridColumn.Width));
			xTabSettings.SetAttribute("HistogramGridColumnWidth", gridLengthConverter.ConvertToInvariantString(m_ctrlGlucoseDistributionHistogramGridColumn.Width));
		}

		/// <summary>
		/// Each flag is written to both the state object and its checkbox, so the checkbox shows
		/// the value the state uses. A missing attribute leaves both at their current values.
		/// </summary>
		private void DoRestoreDailyStatsTabSettings(XObject xWindowSettings)
		{
			XObject xTabSettings = new XObject(xWindowSettings.Element.SelectSingleNode("DailyStatsTabSettings") as XmlElement);

			if (xTabSettings.IsNotNull())
			{
				m_ctrlDailyStatsViewSize.SelectedItem = xTabSettings.GetAttribute<int>("CurrentViewSize");

				if (xTabSettings.HasAttribute("IsDisplayPieCharts"))
				{
					m_dailyStatsState.IsDisplayPieCharts = xTabSettings.GetAttribute<bool>("IsDisplayPieCharts");
					m_ctrlDailyStatsIsDisplayPieCharts.IsChecked = m_dailyStatsState.IsDisplayPieCharts;
				}

				if (xTabSettings.HasAttribute("IsDisplayEmptyDays"))
				{
					m_dailyStatsState.IsDisplayEmptyDays = xTabSettings.GetAttribute<bool>("IsDisplayEmptyDays");
					m_ctrlDailyStatsIsDisplayEmptyDays.IsChecked = m_dailyStatsState.IsDisplayEmptyDays;
				}
			}
		}

		/// <summary>
		/// The two display flags and the view size are read from m_dailyStatsState rather than from
		/// the checkboxes.
		/// </summary>
		private void DoSaveDailyStatsTabSettings(XObject xWindowSettings)
		{
			XObject xTabSettings = new XObject(xWindowSettings.Element.SelectSingleNode("DailyStatsTabSettings") as XmlElement);

			if (xTabSettings.IsNull())
			{
				xTabSettings = new XObject("DailyStatsTabSettings", xWindowSettings.Element.OwnerDocument);
				xWindowSettings.Element.AppendChild(xTabSettings.Element);
			}

			xTabSettings.SetAttribute("CurrentViewSize", m_dailyStatsState.CurrentViewSize);
			xTabSettings.SetAttribute("IsDisplayPieCharts", m_dailyStatsState.IsDisplayPieCharts);
			xTabSettings.SetAttribute("IsDisplayEmptyDays", m_dailyStatsState.IsDisplayEmptyDays);
		}

		/// <summary>
		/// Column layout restoration is passed to WpfGridTools.RestoreGridInfo, which receives the
		/// whole tab element.
		/// </summary>
		private void DoRestorePatientTabSettings(XObject xWindowSettings)
		{
			XObject xTabSettings = new XObject(xWindowSettings.Element.SelectSingleNode("PatientTabSettings") as XmlElement);

			if (xTabSettings.IsNotNull())
			{
				WpfGridTools.RestoreGridInfo(m_ctrlPatientDataGrid, xTabSettings);
			}
		}

		/// <summary>
		/// FetchGridInfo builds a new grid-info element in the settings document's owner, so it can
		/// be inserted here. An existing element with the same name is replaced, so at most one
		/// copy is kept. On the first save it is appended.
		/// </summary>
		private void DoSavePatientTabSettings(XObject xWindowSettings)
		{
			XObject xTabSettings = new XObject(xWindowSettings.Element.SelectSingleNode("PatientTabSettings") as XmlElement);

			if (xTabSettings.IsNull())
			{
				xTabSettings = new XObject("PatientTabSettings", xWindowSettings.Element.OwnerDocument);
				xWindowSettings.Element.AppendChild(xTabSettings.Element);
			}

			XObject gridInfosettings = WpfGridTools.FetchGridInfo(m_ctrlPatientDataGrid, xWindowSettings.Element.OwnerDocument);
			// The element's own name serves as a relative XPath, so only direct children of the
			// tab element are matched.
			XmlElement xGridInfoElement = xTabSettings.Element.SelectSingleNode(gridInfosettings.Element.Name) as XmlElement;
			if (xGridInfoElement == null)
			{
				xTabSettings.Element.AppendChild(gridInfosettings.Element);
			}
			else
			{
				xTabSettings.Element.ReplaceChild(gridInfosettings.Element, xGridInfoElement);
			}
		}

		/// <summary>
		/// Loads the license-acceptance flag and the previous session's patient ID into fields.
		/// Each attribute is optional, so the fields keep their defaults when it is absent. The
		/// attribute names must match those written in DoSaveMainWindowSettings exactly, or earlier
		/// saved values are not found.
		/// </summary>
		private void DoRestoreMainWindowSettings(XObject xWindowSettings)
		{
			XObject xTabSettings = new XObject(xWindowSettings.Element.SelectSingleNode("MainWindowSettings") as XmlElement);

			if (xTabSettings.IsNotNull())
			{
				if (xTabSettings.HasAttribute("DidAcceptLicenseAgreement9"))
				{
					this.m_didAcceptLicenseAgreement = xTabSettings.GetAttribute<bool>("DidAcceptLicenseAgreement9");
				}

				if (xTabSettings.HasAttribute("PriorSessionsPatientId"))
				{
					this.m_priorSessionsPatientId = xTabSettings.GetAttribute<Guid>("PriorSessionsPatientId");
				}
			}
		}

		private void DoSaveMainWindowSettings(XObject xWindowSettings)
		{
			XObject xTabSettings = new XObject(xWindowSettings.Element.SelectSingleNode("MainWindowSettings") as XmlElement);

			if (xTabSettings.IsNull())
			{
				xTabSettings = new XObject("MainWindowSettings", xWindowSettings.Element.OwnerDocument);
				xWindowSettings.Element.AppendChild(xTabSettings.Element);
			}

			xTabSettings.SetAttribute("DidAcceptLicenseAgreement9", this.m_didAcceptLicenseAgreement);
			// The current patient's ID is stored under the prior-session name, so the next restore
			// loads it into m_priorSessionsPatientId.
			xTabSettings.SetAttribute("PriorSessionsPatientId", this.m_currentPatientId);
		}

		#endregion

		#region Help Menu

		/// <summary>
		/// Opens the home page URL for the current culture through the shell, which launches the
		/// default handler for the AbsoluteUri string. A null URI does nothing.
		/// </summary>
		private void m_ctrlHomeTabHyperlink_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				#region Function Trace

				ProgramContext.Current.AddSessionLogEntry(TraceTitle);

				#endregion

				Uri uri = DoAppendCultureToUrl(Program.HomePageUrl);
				if (uri != null)
				{
					Process.Start(uri.AbsoluteUri);
				}
			}
			catch (Exception ex)
			{
				#region Exception and Trace

				ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Exception, ex.ToString()));

				// Display message
				FireMessage("DoShowUnhandledException", ex.Message);

				#endregion
			}
		}

		#endregion
		#region Help Menu

		/// <summary>
		/// Same pattern as the home link, using Program.OnlineHelpUrl.
		/// </summary>
		private void m_ctrlOnlineHelp_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				#region Function Trace

				ProgramContext.Current.AddSessionLogEntry(TraceTitle);

				#endregion

				Uri uri = DoAppendCultureToUrl(Program.OnlineHelpUrl);
				if (uri != null)
				{
					Process.Start(uri.AbsoluteUri);
				}
			}
			catch (Exception ex)
			{
				#region Exception and Trace

				ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Exception, ex.ToString()));

				// Display message
				FireMessage("DoShowUnhandledException", ex.Message);

				#endregion
			}
		}

		/// <summary>
		/// Shows the About dialog modally and calls DoUpdateWindow after it closes.
		/// </summary>
		private void m_ctrlHelpAbout_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				#region Function Trace

				ProgramContext.Current.AddSessionLogEntry(TraceTitle);

				#endregion

				// Runs a full garbage collection before the dialog opens.
				GC.Collect();

				HelpAboutWindow window = new HelpAboutWindow();
				// Setting Owner ties the dialog to the main window, so it stays above it and
				// minimizes with it.
				window.Owner = this;
				window.ShowDialog();

				DoUpdateWindow();
			}
			catch (Exception ex)
			{
				#region Exception and Trace

				ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Exception, ex.ToString()));

				// Display message
				FireMessage("DoShowUnhandledException", ex.Message);

				#endregion
			}
		}

		#endregion
		#region Import Menu

		/// <summary>
		/// Imports patients from a DM3Tools-located patient database. It runs only when
		/// m_backgroundWorker is null, and otherwise the click does nothing. A base folder comes
		/// from the prior default path, or from a file dialog if that path is empty or Shift is
		/// held. After the folder and the document signature are validated, the operator is asked
		/// to import the patients that have a receiver number. Validation failures throw, and the
		/// catch below logs them and shows them to the operator.
		/// </summary>
		private void m_ctrlUpgradeDM3Database_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				#region Function Trace

				ProgramContext.Current.AddSessionLogEntry(TraceTitle);

				#endregion

				if (m_backgroundWorker == null)
				{
					#region Obtain DM3.xx BaseDM3FolderPath
					string priorPatientDatabaseFilePath = Program.PriorDefaultDm3PatientDatabaseFilePath;
					string baseDM3FolderPath = DM3Tools.ExtractDM3BaseFolderPathFromPatientDatabaseFilePath(priorPatientDatabaseFilePath);

					// Holding Shift forces the file dialog even when the prior path gives a usable
					// folder.
					if (baseDM3FolderPath.IsNullOrEmpty() || KeyUtils.IsShiftKeyDown())
					{
						#region OpenFileDialog
						bool? dialogResult;

						OpenFileDialog ofd = new OpenFileDialog();

						ofd.Title = Program.ResourceLookup(ResourceKeyTypes.MainWindow_LocateDM3PatientDatabaseTitlePrompt);
						ofd.Filter = Program.ResourceLookup(ResourceKeyTypes.FileFilter_DM3PatientDatabase) + "|Patients.xml|" +
									Program.ResourceLookupNoPipe(ResourceKeyTypes.FileFilter_AllFiles) + " (*.*)|*.*";
						ofd.FileName = Path.GetFileName(priorPatientDatabaseFilePath);
						ofd.DefaultExt = Path.GetFileName(priorPatientDatabaseFilePath);
						ofd.InitialDirectory = Path.GetDirectoryName(priorPatientDatabaseFilePath);
						ofd.Multiselect = false;
						// The FileOk handler keeps the dialog open until the chosen file gives a
						// non-empty base folder.
						ofd.FileOk += DM3PatientDatabase_FileOk;
						dialogResult = ofd.ShowDialog(this);
						if (dialogResult == true)
						{
							priorPatientDatabaseFilePath = ofd.FileName;
							baseDM3FolderPath = DM3Tools.ExtractDM3BaseFolderPathFromPatientDatabaseFilePath(priorPatientDatabaseFilePath);
						}
						else
						{
							// Cancelling the dialog ends the handler silently, with no message and
							// no exception.
							return;
						}
						#endregion
					}

					if (baseDM3FolderPath.IsNotNullOrEmpty())
					{
						#region Assign BaseDM3FolderPath
						// BaseDM3FolderPath is set before IsValidBaseDM3FolderPath and
						// PatientDatabaseFilePath are read from the same class, so this order must
						// be kept.
						DM3Tools.BaseDM3FolderPath = baseDM3FolderPath;
						bool isValidDM30BaseFolderPath = DM3Tools.IsValidBaseDM3FolderPath;
						#endregion
						if (isValidDM30BaseFolderPath)
						{
							#region Load XmlDocument and Import
							XmlDocument patientsXml = new XmlDocument();
							// Whitespace is preserved so the document is loaded as stored before
							// its signature is checked. Normalized whitespace could change the
							// content the check sees.
							patientsXml.PreserveWhitespace = true;
							patientsXml.Load(DM3Tools.PatientDatabaseFilePath);
							bool isValidDocumentSignature = CommonTools.VerifyDocumentSignature(patientsXml);
							if (isValidDocumentSignature)
							{
								// Selects Patient children of the root Patients element whose
								// ReceiverNumber is not '0'. In XPath, != against a missing
								// attribute is false, so patients without ReceiverNumber are
								// excluded as well.
								XmlNodeList xNodeList = patientsXml.SelectNodes("/Patients/Patient[@ReceiverNumber!='0']");
								if (xNodeList.Count > 0)
								{
									#region Prompt For Automatic Import
									MessageBoxResult result = MessageBoxResult.No;
									// The prompt includes the match count, such as 3 for three
									// patients found, and passes Yes as the default result.
									result = MessageWindow.Show((Window)this,
																	Program.ResourceLookup(
																		ResourceKeyTypes.MainWindow_ImportFoundDM3PatientsPromptFormatString1, xNodeList.Count.ToString()),
																	Program.ResourceLookup(ResourceKeyTypes.MainWindow_ImportDM3PatientTitle),
																	MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes);

									if (result == MessageBoxResult.Yes)
									{
										DoImportDM3Patients(xNodeList);

										#region Determine Autoimport prompt requirement

										// The status file is written only if it does not exist
										// yet, to record that the import was done manually. An
										// existing file is left unchanged.
										string autoImportStatusFilename = Program.AutoImportDM3PatientStatusFilepath;
										if (!File.Exists(autoImportStatusFilename))
										{
											FileUtils.WriteTextFile(autoImportStatusFilename,
												"Auto Import Not Required: Import of DM3 patients operation was performed manually.");
										}

										#endregion
									}

									#endregion
								}
								else
								{
									#region Indicate No DM3 Patients Were Found

									MessageWindow.Show((Window)this, Program.ResourceLookup(ResourceKeyTypes.MainWindow_NoDM3PatientsFound));
									#endregion
								}
							}
							else
							{
								// A failed signature check stops the import before any patient is
								// read. The catch below logs the error and shows it.
								throw new PridaNorException(
									Program.ResourceLookup(ResourceKeyTypes.Exception_DataManager_DM3PatientDatabaseSignatureVerificationFailure));
							}
							#endregion
						}
						else
						{
							throw new PridaNorException(Program.ResourceLookup(ResourceKeyTypes.Exception_DM3PatientDatabaseFolderInvalid));
						}
					}
					else
					{
						// Reached when neither the prior path nor the dialog gave a base folder.
						throw new PridaNorException(Program.ResourceLookup(ResourceKeyTypes.Exception_DM3PatientDatabaseFolderInvalid));
					}

					#endregion
				}
			}
			catch (Exception ex)
			{
				#region Exception and Trace

				ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Exception, ex.ToString()));

				// Display message
				FireMessage("DoShowUnhandledException", ex.Message);

				#endregion
			}
		}

		/// <summary>
		/// Vetoes the dialog's OK by setting e.Cancel unless the selected file name gives a
		/// non-empty base folder. If the sender is not an OpenFileDialog, test stays false and the
		/// dialog stays open.
		/// </summary>
		private void DM3PatientDatabase_FileOk(object sender, CancelEventArgs e)
		{
			bool test = false;
			OpenFileDialog ofdTest = sender as OpenFileDialog;
			if (ofdTest != null)
			{
				test = DM3Tools.ExtractDM3BaseFolderPathFromPatientDatabaseFilePath(ofdTest.FileName).IsNotNullOrEmpty();
			}
			e.Cancel = !test;
		}

		#endregion
		#region Help Menu

		/// <summary>
		/// Opens the receiver reset tool directly, the same tool that
		/// DoPromptForReceiverResetAfterDownload opens on a Yes answer.
		/// </summary>
		private void m_ctrlResetReceiver_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				#region Function Trace

				ProgramContext.Current.AddSessionLogEntry(TraceTitle);

				#endregion

				this.DoOpenResetReceiverToolWindow();
			}
			catch (Exception ex)
			{
				#region Exception and Trace

				ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Exception, ex.ToString()));

				// Display message
				FireMessage("DoShowUnhandledException", ex.Message);

				#endregion
			}
		}

		#endregion
	}
}
