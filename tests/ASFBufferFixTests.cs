using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace ASFBufferFix.Tests
{
	public class ASFBufferFixTests
	{
		const string HeaderGuid = "75B22630-668E-11CF-A6D9-00AA0062CE6C";
		const string HeaderExtensionGuid = "5FBF03B5-A92E-11CF-8EE3-00C00C205365";
		const string ExtendedStreamPropertiesGuid = "14E6A5CB-C672-4332-8399-A96952065B5A";

		/// <summary>
		/// The form as the program builds it, with its protected drag handlers raised from outside.
		/// </summary>
		class DropForm : frmASFBufferFix
		{
			public DragEventArgs RaiseDragEnter(IDataObject data)
			{
				DragEventArgs e = new DragEventArgs(data, 0, 0, 0, DragDropEffects.Copy, DragDropEffects.None);
				OnDragEnter(e);
				return e;
			}

			public void RaiseDragDrop(IDataObject data)
			{
				OnDragDrop(new DragEventArgs(data, 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy));
			}
		}

		/// <summary>
		/// An ASF object: its GUID, its size counting the 24-byte header, then its payload.
		/// </summary>
		static byte[] Obj(string guid, params byte[][] payload)
		{
			byte[] data = payload.SelectMany(p => p).ToArray();
			return new Guid(guid).ToByteArray().Concat(BitConverter.GetBytes((ulong)(data.Length + 24))).Concat(data).ToArray();
		}

		static byte[] Pattern(int length)
		{
			return Enumerable.Range(1, length).Select(i => (byte)i).ToArray();
		}

		static string WriteTemp(byte[] bytes)
		{
			string path = Path.GetTempFileName();
			File.WriteAllBytes(path, bytes);
			return path;
		}

		/// <summary>
		/// Runs the action while a timer closes every message box it opens, and returns their captions in order.
		/// </summary>
		static List<string> CloseBoxes(Form main, Action action)
		{
			List<string> captions = new List<string>();
			using (Timer timer = new Timer { Interval = 100 })
			{
				timer.Tick += (s, e) =>
				{
					foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f != main).ToList())
					{
						captions.Add(box.Text);
						box.Close();
					}
				};
				timer.Start();
				action();
			}
			return captions;
		}

		[Fact]
		public void DroppedFilesArePatchedOneBoxEach()
		{
			// Header (6 bytes), Header Extension (22 bytes) holding two Extended Stream Properties
			// objects, whose data starts at bytes 100 and 188, then an object after the header.
			byte[] asf = Obj(HeaderGuid, new byte[6],
				Obj(HeaderExtensionGuid, new byte[22], Obj(ExtendedStreamPropertiesGuid, Pattern(64)), Obj(ExtendedStreamPropertiesGuid, Pattern(64))))
				.Concat(Obj(Guid.NewGuid().ToString(), Pattern(10))).ToArray();
			byte[] other = Pattern(100);
			string asfPath = WriteTemp(asf), otherPath = WriteTemp(other);

			using (DropForm form = new DropForm())
			{
				List<string> captions = CloseBoxes(form, () => form.RaiseDragDrop(new DataObject(DataFormats.FileDrop, new[] { asfPath, otherPath })));
				Assert.Equal(new[] { "Done.", "Error" }, captions);
			}

			byte[] expected = (byte[])asf.Clone();
			foreach (int data in new[] { 100, 188 })
			{
				BitConverter.GetBytes(4000u).CopyTo(expected, data + 20);
				BitConverter.GetBytes(4000u).CopyTo(expected, data + 32);
			}
			Assert.Equal(expected, File.ReadAllBytes(asfPath));
			Assert.Equal(other, File.ReadAllBytes(otherPath));
		}

		[Fact]
		public void OnlyFileDropsAreTaken()
		{
			using (DropForm form = new DropForm())
			{
				Assert.Equal(DragDropEffects.Copy, form.RaiseDragEnter(new DataObject(DataFormats.FileDrop, new[] { "a.wmv" })).Effect);
				Assert.Equal(DragDropEffects.None, form.RaiseDragEnter(new DataObject(DataFormats.Text, "a.wmv")).Effect);
			}
		}

		[Fact]
		public void AboutMenuItemOpensAboutBox()
		{
			using (frmASFBufferFix form = new frmASFBufferFix())
				Assert.Equal(new[] { "About" }, CloseBoxes(form, () => form.ContextMenuStrip.Items[0].PerformClick()));
		}

		[Fact]
		public void UnknownObjectsAreSteppedOverByTheirSize()
		{
			// The unknown object's payload looks like an Extended Stream Properties object, which
			// the parser must not read into.
			byte[] asf = Obj(HeaderGuid, new byte[6], Obj(Guid.NewGuid().ToString(), Obj(ExtendedStreamPropertiesGuid, Pattern(64))));
			string path = WriteTemp(asf);

			Assert.Equal(0, new ASFParse(path).FixBufferSizes());
			Assert.Equal(asf, File.ReadAllBytes(path));
		}

		[Fact]
		public void BadFilesThrowAndAreLeftUnlocked()
		{
			// A file with no ASF header, and one that ends in an object of size zero, as a truncated
			// file padded with zeros does.
			string notAsf = WriteTemp(Obj(ExtendedStreamPropertiesGuid, Pattern(64)));
			string damaged = WriteTemp(Obj(HeaderGuid, new byte[6], Obj(ExtendedStreamPropertiesGuid, Pattern(64)), new byte[24]));

			foreach (Tuple<string, string> bad in new[] { Tuple.Create(notAsf, "This is not an ASF file."), Tuple.Create(damaged, "This ASF file is damaged.") })
			{
				// The parse runs aside, so that one that never ends fails the test instead of hanging it.
				Task<Exception> parse = Task.Run(() => Assert.Throws<Exception>(() => new ASFParse(bad.Item1)));
				Assert.True(parse.Wait(10000));
				Assert.Equal(bad.Item2, parse.Result.Message);
				new FileStream(bad.Item1, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Close();
			}
		}
	}
}
