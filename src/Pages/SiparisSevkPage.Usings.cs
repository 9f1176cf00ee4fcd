namespace MideTra.Pages;

using System.Text.Json;

using Microsoft.Maui.Controls;

using MideTra.Models;
using MideTra.Services;
using Newtonsoft.Json;
using static Microsoft.Maui.Controls.Element;
using PdfSharpCore.Pdf.Filters;
using System.Collections.Immutable;
using PdfSharpCore.Pdf.IO;
using PdfSharpCore.Pdf;


public partial class SiparisSevkPage : TabbedPage
{



}
