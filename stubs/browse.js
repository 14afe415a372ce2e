// Opens one page of the running site in headless Chromium, answers the request for the Google
// Maps API with stubs/google-maps.js and every other outside request with an empty reply, and
// prints the page's visible text; given a file name as well, it saves a screenshot there.
// Usage: node stubs/browse.js URL [screenshot.png]
const { chromium } = require("playwright-core");
const path = require("path");

(async () => {
	const [url, screenshot] = process.argv.slice(2);
	const site = new URL(url).host;
	const browser = await chromium.launch({
		executablePath: "/usr/bin/chromium",
		args: ["--no-sandbox", "--disable-gpu", "--disable-background-networking", "--disable-component-update", "--disable-sync"]
	});
	const page = await browser.newPage();
	page.on("pageerror", error => console.error("Page error: " + error.message));
	page.on("dialog", dialog => { console.log("Alert: " + dialog.message()); dialog.dismiss(); });
	await page.route(address => address.host !== site, route =>
		route.request().url().startsWith("https://maps.googleapis.com/maps/api/js")
			? route.fulfill({ path: path.join(__dirname, "google-maps.js"), contentType: "text/javascript" })
			: route.fulfill({ body: "" }));
	await page.goto(url);
	await page.waitForTimeout(500);
	console.log(await page.innerText("body"));
	if (screenshot) await page.screenshot({ path: screenshot, fullPage: true });
	await browser.close();
})();
