<%@ Page Language="C#" %>
<%-- The master page sends browsers that run no scripts here (CheckJS). --%>
<!DOCTYPE html>
<html>
<head><title>Portal</title></head>
<body>
<p>The portal needs a browser that runs JavaScript. Please enable scripts and <a href="<%= ResolveUrl("~/Portal/Default.aspx") %>">open the portal again</a>.</p>
</body>
</html>
