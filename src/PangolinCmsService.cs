/*
 * CMS service that writes the build version into clientVersion both before and after each request
 * header is populated.
 */
using com.torvinex.cms;
using com.torvinex.rpc;

public class PangolinCmsService : CMSService {

	protected override void PopulatePreRequestHeader(RequestHeader header, IAuditCommand cmd) {
		header.clientVersion = BuildConfig.Version;
	}

	protected override void PopulatePostRequestHeader(RequestHeader header, IAuditCommand cmd) {
		header.clientVersion = BuildConfig.Version;
	}
}
