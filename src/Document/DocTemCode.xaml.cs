/*
 * Fills a two-copy label: each copy shows the item name, the code wrapped in asterisks in its tem
 * field, and the plain code. Both copies get identical text.
 */
using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Resources;

namespace medicine.Document
{
	/// <summary>
	/// Interaction logic for DocTemCode.xaml
	/// </summary>
	public partial class DocTemCode : UserControl
	{
		public DocTemCode(string name, string code, string price, string unit)
		{
			this.InitializeComponent();
			this.name1.Text = name;
			this.name2.Text = name;
			this.tem1.Text = "*" + code + "*";
			this.tem2.Text = "*" + code + "*";
			this.code1.Text = code;
			this.code2.Text = code;
		}
	}
}
