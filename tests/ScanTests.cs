/*
 * Tests the scanner calls of StatusAPI: image settings, scan and cropping areas, reading images
 * into numbered slots, read-back callbacks, and the ESCN store keyed by crop area, file id and
 * tag. Settings are read back through the matching Get calls, so each test checks how a value is
 * kept, including the rounding of the threshold and how rectangles map to start and end points.
 * Scans take their image from the check.image file, whose bytes the tests compare with what comes
 * back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Xunit;

namespace com.mivolix.pos.driver.Tests
{
    public class ScanTests
    {
        [Fact]
        public void ScannerSettingsAreKeptAndReadBack()
        {
            // The scanner.memory setting sets the capacity reported by
            // SCNGetImageRemainingCapacity.
            StatusAPI api = Printers.Open("scanner", "check.micr=T1T", "scanner.memory=1000");
            Assert.Equal(ErrorCode.SUCCESS, api.SCNSetImageFormat(Format.EPS_BI_SCN_JPEGNORMAL));
            Format format;
            Assert.Equal(ErrorCode.SUCCESS, api.SCNGetImageFormat(out format));
            Assert.Equal(Format.EPS_BI_SCN_JPEGNORMAL, format);

            Assert.Equal(ErrorCode.SUCCESS, api.SCNSetImageQuality(ColorDepth.EPS_BI_SCN_1BIT, -0.5, Color.EPS_BI_SCN_COLOR, ExOption.EPS_BI_SCN_SHARP));
            ColorDepth depth;
            double threshold;
            Color color;
            ExOption option;
            Assert.Equal(ErrorCode.SUCCESS, api.SCNGetImageQuality(out depth, out threshold, out color, out option));
            Assert.Equal(ColorDepth.EPS_BI_SCN_1BIT, depth);
            // Worked number: -0.5 × 127 = -63.5 is kept as -63, so the threshold reads back as
            // -63/127 rather than -0.5.
            Assert.Equal(-63 / 127.0, threshold);
            Assert.Equal(Color.EPS_BI_SCN_COLOR, color);
            Assert.Equal(ExOption.EPS_BI_SCN_SHARP, option);

            Assert.Equal(ErrorCode.SUCCESS, api.SCNSetScanArea(new Rectangle(10, 20, 100, 50)));
            Rectangle area;
            Assert.Equal(ErrorCode.SUCCESS, api.SCNGetScanArea(out area));
            Assert.Equal(new Rectangle(10, 20, 100, 50), area);
            // This overload takes start and end coordinates, which read back unchanged.
            Assert.Equal(ErrorCode.SUCCESS, api.SCNSetScanArea(1, 2, 3, 4));
            int startX, startY, endX, endY;
            Assert.Equal(ErrorCode.SUCCESS, api.SCNGetScanArea(out startX, out startY, out endX, out endY));
            Assert.Equal(new[] { 1, 2, 3, 4 }, new[] { startX, startY, endX, endY });

            // Setting id 1 again replaces its area. Start (1,1) with end (60,40) reads back as
            // Rectangle(1,1,59,39), so width and height are end minus start; likewise area 2 at
            // 5,6,70,80 reads back as 5,6,65,74.
            Assert.Equal(ErrorCode.SUCCESS, api.SCNSetCroppingArea(1, new Rectangle(0, 0, 50, 40)));
            Assert.Equal(ErrorCode.SUCCESS, api.SCNSetCroppingArea(2, 5, 6, 70, 80));
            Assert.Equal(ErrorCode.SUCCESS, api.SCNSetCroppingArea(1, 1, 1, 60, 40));
            Hashtable areas;
            Assert.Equal(ErrorCode.SUCCESS, api.SCNGetCroppingAreas(out areas));
            Assert.Equal(2, areas.Count);
            Assert.Equal(new Rectangle(1, 1, 59, 39), areas[(byte)1]);
            Assert.Equal(new Rectangle(5, 6, 65, 74), areas[(byte)2]);
            Assert.Equal(ErrorCode.SUCCESS, api.SCNDeleteCroppingArea(1));
            byte[] raw;
            Assert.Equal(ErrorCode.SUCCESS, api.SCNGetCroppingAreas(out raw));
            // The byte form gives the id followed by its four coordinates, here area 2 only, since
            // area 1 was deleted.
            Assert.Equal(new byte[] { 2, 5, 6, 70, 80 }, raw);
            // Deleting an id that is no longer defined gives ERR_CROPAREAID.
            Assert.Equal(ErrorCode.ERR_CROPAREAID, api.SCNDeleteCroppingArea(1));

            Assert.Equal(ErrorCode.SUCCESS, api.SCNSelectScanFace(ScanSide.MF_SCAN_FACE_BACK));
            Assert.Equal(ErrorCode.SUCCESS, api.SCNSelectScanUnit(ScanUnit.EPS_BI_SCN_UNIT_CARD));
            byte clamp;
            // The clamp status reads 0 before SCNClampPaper and 1 after it.
            api.SCNGetClampStatus(out clamp);
            Assert.Equal(0, clamp);
            Assert.Equal(ErrorCode.SUCCESS, api.SCNClampPaper());
            Assert.Equal(ErrorCode.SUCCESS, api.SCNGetClampStatus(out clamp));
            Assert.Equal(1, clamp);

            PreScanResult result;
            Assert.Equal(ErrorCode.SUCCESS, api.SCNPreScan(out result, out threshold));
            Assert.Equal(PreScanResult.NORMAL_COMPLETETION, result);
            // Pre-scan reports the threshold stored by SCNSetImageQuality.
            Assert.Equal(-63 / 127.0, threshold);
            int capacity;
            Assert.Equal(ErrorCode.SUCCESS, api.SCNGetImageRemainingCapacity(out capacity));
            Assert.Equal(1000, capacity);
            // After the check is ejected, pre-scan reports ABNORMAL_COMPLETION.
            api.MICREjectCheck();
            api.SCNPreScan(out result, out threshold);
            Assert.Equal(PreScanResult.ABNORMAL_COMPLETION, result);
            api.CloseMonPrinter();
        }

        [Fact]
        public void ScannerSettingsOutOfRangeAreRefused()
        {
            StatusAPI api = Printers.Open("scanrange");
            // Each call passes one refused value: format 8, threshold 1.5, color depth 2, a
            // coordinate of 256, a start past its end, a negative cropping coordinate, face 2 and
            // unit 0x32.
            Assert.Equal(ErrorCode.ERR_PARAM, api.SCNSetImageFormat((Format)8));
            Assert.Equal(ErrorCode.ERR_PARAM, api.SCNSetImageQuality(ColorDepth.EPS_BI_SCN_8BIT, 1.5, Color.EPS_BI_SCN_MONOCHROME, ExOption.EPS_BI_SCN_AUTO));
            Assert.Equal(ErrorCode.ERR_PARAM, api.SCNSetImageQuality((ColorDepth)2, 0, Color.EPS_BI_SCN_MONOCHROME, ExOption.EPS_BI_SCN_AUTO));
            Assert.Equal(ErrorCode.ERR_PARAM, api.SCNSetScanArea(0, 0, 256, 10));
            Assert.Equal(ErrorCode.ERR_PARAM, api.SCNSetScanArea(20, 0, 10, 10));
            Assert.Equal(ErrorCode.ERR_PARAM, api.SCNSetCroppingArea(1, -1, 0, 10, 10));
            Assert.Equal(ErrorCode.ERR_PARAM, api.SCNSelectScanFace((ScanSide)2));
            Assert.Equal(ErrorCode.ERR_PARAM, api.SCNSelectScanUnit((ScanUnit)0x32));
            // With no check set up for this printer, clamping times out waiting for paper.
            Assert.Equal(ErrorCode.ERR_PAPERINSERT_TIMEOUT, api.SCNClampPaper());
            api.CloseMonPrinter();
        }

        [Fact]
        public void ScannedImagesAreKeptUnderTheirIds()
        {
            byte[] png = Printers.Image("scan.png", 40, 20);
            StatusAPI api = Printers.Open("scan", "check.image=scan.png", "scanner.memory=100000");
            // Both images are kept, whether saved to non-volatile memory or not, and image 5's
            // three add-info bytes also count against capacity.
            Assert.Equal(ErrorCode.SUCCESS, api.SCNReadImage(5, SelectSheet.EPS_BI_SCN_CHECKPAPER, 0, new byte[] { 1, 2, 3 }, NVMemory.EPS_BI_SCN_NVMEMORY_SAVE));
            Assert.Equal(ErrorCode.SUCCESS, api.SCNReadImage(6, SelectSheet.EPS_BI_SCN_CHECKPAPER, 0, null, NVMemory.EPS_BI_SCN_NVMEMORY_NOTSAVE));
            int[] ids;
            Assert.Equal(ErrorCode.SUCCESS, api.SCNGetImageList(out ids));
            Assert.Equal(new[] { 5, 6 }, ids.OrderBy(id => id));
            int capacity;
            api.SCNGetImageRemainingCapacity(out capacity);
            // Worked number: two copies of the png plus the three add-info bytes are taken from
            // the 100000 of scanner.memory.
            Assert.Equal(100000 - 2 * png.Length - 3, capacity);

            byte[] data;
            int imageX;
            SCNStatus status;
            SCNDetail detail;
            Assert.Equal(ErrorCode.SUCCESS, api.SCNRetransmissionImage(5, out data, out imageX, out status, out detail, 100));
            Assert.Equal(png, data);
            // imageX is the image width, 40 pixels.
            Assert.Equal(40, imageX);
            Assert.Equal(SCNStatus.COMPLETE, status);
            Assert.Equal(SCNDetail.COMPLETE, detail);

            Assert.Equal(ErrorCode.SUCCESS, api.SCNDeleteImage(5));
            api.SCNGetImageList(out ids);
            Assert.Equal(new[] { 6 }, ids);
            Assert.Equal(ErrorCode.ERR_NO_IMAGE, api.SCNRetransmissionImage(5, out data, out imageX, out status, out detail, 100));
            // On failure, data comes back empty rather than null.
            Assert.Empty(data);
            Assert.Equal(ErrorCode.ERR_NO_IMAGE, api.SCNDeleteImage(5));
            api.CloseMonPrinter();
        }

        [Fact]
        public void EachScanIsNotifiedUntilCancelled()
        {
            byte[] png = Printers.Image("scanback.png", 140, 30);
            StatusAPI api = Printers.Open("scanback", "check.image=scanback.png", "port=COM4");
            List<string> seen = new List<string>();
            // Each scan raises SCNReadCallback, then both SCNReadCallbackEx handlers in the order
            // added; the first Ex handler checks that the data is the png bytes.
            api.SCNReadCallback += (data, x, status, detail) => seen.Add(data.Length + "/" + x + "/" + status + "/" + detail);
            api.SCNReadCallbackEx += (data, x, status, detail, port) => Assert.Equal(png, data);
            api.SCNReadCallbackEx += (data, x, status, detail, port) => seen.Add(port);
            Assert.Equal(ErrorCode.SUCCESS, api.SCNSetReadBack());
            api.SCNReadImage(1, SelectSheet.EPS_BI_SCN_CHECKPAPER, 0, null, NVMemory.EPS_BI_SCN_NVMEMORY_NOTSAVE);
            // the callback decodes the width as SCNRetransmissionImage does
            byte[] image;
            int imageX;
            SCNStatus scnStatus;
            SCNDetail scnDetail;
            Assert.Equal(ErrorCode.SUCCESS, api.SCNRetransmissionImage(1, out image, out imageX, out scnStatus, out scnDetail, 100));
            // There is one entry from each handler that adds to the list, with status and detail
            // printed as their enum names.
            Assert.Equal(new[] { png.Length + "/" + imageX + "/COMPLETE/COMPLETE", "COM4" }, seen);

            Assert.Equal(ErrorCode.SUCCESS, api.SCNCancelReadBack());
            api.SCNReadImage(2, SelectSheet.EPS_BI_SCN_CHECKPAPER, 0, null, NVMemory.EPS_BI_SCN_NVMEMORY_NOTSAVE);
            // After SCNCancelReadBack, a further scan adds nothing.
            Assert.Equal(2, seen.Count);
            api.CloseMonPrinter();
        }

        [Fact]
        public void StoredImagesAreFoundByTheirKeys()
        {
            Printers.Image("escn.png", 64, 32);
            // The escn.cropareas setting gives the maximum number of crop areas, and escn.images
            // the number of image slots.
            StatusAPI api = Printers.Open("escn", "check.image=escn.png", "escn.cropareas=2", "escn.images=3");
            api.SCNReadImage(1, SelectSheet.EPS_BI_SCN_CHECKPAPER, 0, null, NVMemory.EPS_BI_SCN_NVMEMORY_NOTSAVE);
            // ESCNEnable is static and selects memory storage; the scan before it supplies the
            // image that the store calls use.
            Assert.Equal(ErrorCode.SUCCESS, StatusAPI.ESCNEnable(Storage.CROP_STORE_MEMORY));

            int max;
            Assert.Equal(ErrorCode.SUCCESS, api.ESCNGetMaxCropAreas(out max));
            Assert.Equal(2, max);
            Assert.Equal(ErrorCode.SUCCESS, api.ESCNDefineCropArea(1, new Rectangle(0, 0, 300, 100)));
            Assert.Equal(ErrorCode.SUCCESS, api.ESCNDefineCropArea(2, 10, 10, 400, 200));
            // Crop area 3 is past the maximum of 2.
            Assert.Equal(ErrorCode.ERR_CROPAREAID, api.ESCNDefineCropArea(3, 10, 10, 400, 200));

            Assert.Equal(ErrorCode.SUCCESS, api.ESCNStoreImage(1, "F1", "T1", 1));
            Assert.Equal(ErrorCode.SUCCESS, api.ESCNStoreImage(2, "F2", "T2", 2));
            // The same crop area, file id and tag cannot be stored twice, and the two stored
            // images leave 1 of the 3 slots.
            Assert.Equal(ErrorCode.ERR_EXIST, api.ESCNStoreImage(2, "F2", "T2", 0));
            Assert.Equal(1, api.ESCNRemainingImages);

            Image image;
            // The Image overload decodes the stored bytes, while the byte overload returns the png
            // file's bytes unchanged.
            Assert.Equal(ErrorCode.SUCCESS, api.ESCNRetrieveImage(2, "F2", "T2", out image));
            Assert.Equal(new Size(64, 32), image.Size);
            byte[] data;
            Assert.Equal(ErrorCode.SUCCESS, api.ESCNRetrieveImage(1, "F1", "T1", out data));
            Assert.Equal(System.IO.File.ReadAllBytes(System.IO.Path.Combine(Printers.Folder, "escn.png")), data);

            // Clearing by file id F1 removes image 1, so a later clear by tag T1 finds nothing;
            // clearing all images returns every slot, back to 3.
            Assert.Equal(ErrorCode.SUCCESS, api.ESCNClearImage(ClearImageFlag.CROP_CLEAR_BY_FILEID, 0, "F1", null));
            Assert.Equal(ErrorCode.ERR_NOT_FOUND, api.ESCNRetrieveImage(1, "F1", "T1", out data));
            Assert.Empty(data);
            Assert.Equal(ErrorCode.ERR_NOT_FOUND, api.ESCNClearImage(ClearImageFlag.CROP_CLEAR_BY_IMAGETAGDATA, 0, null, "T1"));
            Assert.Equal(ErrorCode.SUCCESS, api.ESCNClearImage(ClearImageFlag.CROP_CLEAR_ALL_IMAGE, 0, null, null));
            Assert.Equal(3, api.ESCNRemainingImages);

            // LastError is reset so the final check shows that none of the property sets below
            // recorded an error.
            api.ResetLastError();
            api.ESCNAutoSize = AutoSize.CROP_AUTOSIZE_ENABLE;
            api.ESCNCutSize = 1200;
            api.ESCNRotate = Rotate.CROP_ROTATE_ENABLE;
            api.ESCNDocumentSize = new Size(800, 350);
            Assert.Equal(AutoSize.CROP_AUTOSIZE_ENABLE, api.ESCNAutoSize);
            Assert.Equal(1200, api.ESCNCutSize);
            Assert.Equal(Rotate.CROP_ROTATE_ENABLE, api.ESCNRotate);
            Assert.Equal(new Size(800, 350), api.ESCNDocumentSize);
            Assert.Equal(ErrorCode.SUCCESS, api.LastError);
            api.CloseMonPrinter();
        }

        [Fact]
        public void AStoredImageThatDoesNotDecodeIsReported()
        {
            System.IO.File.WriteAllText(System.IO.Path.Combine(Printers.Folder, "garbage.png"), "not an image");
            StatusAPI api = Printers.Open("garbage", "check.image=garbage.png");
            Assert.Equal(ErrorCode.SUCCESS, StatusAPI.ESCNEnable(Storage.CROP_STORE_FILE));
            // No scan has happened yet, so there is no image to store.
            Assert.Equal(ErrorCode.ERR_NO_IMAGE, api.ESCNStoreImage(1, "F", "T", 0));
            api.SCNReadImage(1, SelectSheet.EPS_BI_SCN_CHECKPAPER, 0, null, NVMemory.EPS_BI_SCN_NVMEMORY_NOTSAVE);
            Assert.Equal(ErrorCode.SUCCESS, api.ESCNStoreImage(1, "F", "T", 0));
            Image image;
            // The stored bytes do not decode as an image, so retrieval fails, image is null and
            // the error also goes to LastError.
            Assert.Equal(ErrorCode.ERR_IMAGE_UNKNOWNFORMAT, api.ESCNRetrieveImage(1, "F", "T", out image));
            Assert.Null(image);
            Assert.Equal(ErrorCode.ERR_IMAGE_UNKNOWNFORMAT, api.LastError);
            api.CloseMonPrinter();
        }
    }
}
