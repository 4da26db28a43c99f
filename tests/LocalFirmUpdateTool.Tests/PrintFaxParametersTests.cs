using System;
using System.Collections.Generic;
using System.Reflection;
using Norvirex.Common.Device;
using Norvirex.Common.DeviceControl;
using Xunit;

namespace LocalFirmUpdateTool.Tests
{
	/// <summary>Print and fax job parameters.</summary>
	public class PrintFaxParametersTests
	{
		[Fact]
		public void CopyAndConstraintCopyEveryFieldWithNewResolutionAndCustomScaling()
		{
			var original = new BrPrintParameters
			{
				copyCount = 3,
				resolution = new BrResolution(600, 1200),
				customScaling = new BrPrintCustomScaling(0.5f, 2f, (BrHorizontalAlignment)1, (BrVerticalAlignment)2),
				constraint = new BrPrintParameters.BrPrintParametersConstraint()
			};
			FieldInfo[] fields = typeof(BrPrintParameters).GetFields();
			for (int i = 0; i < fields.Length; i++)
			{
				if (fields[i].FieldType.IsEnum)
				{
					fields[i].SetValue(original, Enum.ToObject(fields[i].FieldType, i + 1)); // a value of its own per field
				}
			}
			foreach (var copy in new[] { new BrPrintParameters(original), original.constraint.ApplyConstraint(original) })
			{
				foreach (FieldInfo field in fields)
				{
					if (field.Name != "resolution" && field.Name != "customScaling")
					{
						Assert.Equal(field.GetValue(original), field.GetValue(copy));
					}
				}
				Assert.NotSame(original.resolution, copy.resolution);
				Assert.Equal((600, 1200), (copy.resolution.Width, copy.resolution.Height));
				Assert.NotSame(original.customScaling, copy.customScaling);
				Assert.Equal((0.5f, 2f, (BrHorizontalAlignment)1, (BrVerticalAlignment)2),
					(copy.customScaling.ScaleX, copy.customScaling.ScaleY, copy.customScaling.HAlignment, copy.customScaling.VAlignment));
			}
			var withoutObjects = new BrPrintParameters(new BrPrintParameters { resolution = null, customScaling = null });
			Assert.Null(withoutObjects.resolution);
			Assert.Null(withoutObjects.customScaling);
		}

		[Fact]
		public void FaxDefaultsAreAsWritten()
		{
			var dials = new List<string> { "0312345678" };
			var fax = new BrFaxTxParameters(dials);
			Assert.Same(dials, fax.DialNumbers);
			Assert.True(fax.StationIdHeaderByDevice);
			BrFaxImageParameters image = fax.ImageParameters;
			Assert.Equal((160, BrMediaSize.ISO_A4, BrFaxResolution.Fine, BrFaxScaling.FitToPaper, BrPrintOrientation.AutoRotation),
				(image.BWThreshold, image.PaperSize, image.Quality, image.Scale, image.Orientation));
			Assert.Equal((0, 0), (image.Origin.X, image.Origin.Y));
		}
	}
}
