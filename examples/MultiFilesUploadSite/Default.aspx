<%@ Page Language="C#" EnableViewState="false" %>
<%@ Register Assembly="ObvaBex.Controls.MultiFilesUpload" Namespace="ObvaBex.Controls.MultiFilesUpload" TagPrefix="obx" %>
<!DOCTYPE html>
<html>
<head><title>Attachments</title></head>
<body style="font-family: sans-serif; margin: 24px">
  <form id="form1" runat="server">
    <h1>Attachments</h1>
    <p>The upload control at run time, mapped to the Attachment SmartObject (ID, FileName, FileSize, FileContent, GroupKey).</p>
    <obx:BZmultifilesUploadControl ID="Attachments" runat="server" AssociationSO="Attachment" AssociationMethod="Create"
      IdProperty="ID" FileNameProperty="FileName" FileSizeProperty="FileSize" FileContentProperty="FileContent" GroupKeyProperty="GroupKey"
      FileLimit="3" AllowedTypes=".txt,.pdf,.png" WatermarkText="Drop up to 3 files (.txt, .pdf, .png) here or click to choose" />
  </form>
</body>
</html>
