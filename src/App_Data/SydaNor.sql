-- The SydaNor tables that the Tools pages read: US ZIP codes and Canadian postal codes.
CREATE TABLE us (
	zipcode varchar(5) NOT NULL PRIMARY KEY,
	city varchar(50) NOT NULL,
	state varchar(50) NOT NULL,
	statecode char(2) NOT NULL,
	countrycode char(2) NOT NULL,
	latitude float NOT NULL,
	longitude float NOT NULL
);

INSERT INTO us (zipcode, city, state, statecode, countrycode, latitude, longitude) VALUES
('10001', 'New York', 'New York', 'NY', 'US', 40.7506, -73.9972),
('10002', 'New York', 'New York', 'NY', 'US', 40.7157, -73.9863),
('10003', 'New York', 'New York', 'NY', 'US', 40.7319, -73.9891),
('10019', 'New York', 'New York', 'NY', 'US', 40.7651, -73.9858),
('10025', 'New York', 'New York', 'NY', 'US', 40.7985, -73.9684),
('11201', 'Brooklyn', 'New York', 'NY', 'US', 40.6940, -73.9903),
('10451', 'Bronx', 'New York', 'NY', 'US', 40.8204, -73.9249),
('07030', 'Hoboken', 'New Jersey', 'NJ', 'US', 40.7450, -74.0322),
('02108', 'Boston', 'Massachusetts', 'MA', 'US', 42.3576, -71.0684),
('60601', 'Chicago', 'Illinois', 'IL', 'US', 41.8858, -87.6181),
('33139', 'Miami Beach', 'Florida', 'FL', 'US', 25.7826, -80.1340),
('90210', 'Beverly Hills', 'California', 'CA', 'US', 34.0901, -118.4065);

CREATE TABLE ca (
	postalcode varchar(7) NOT NULL PRIMARY KEY,
	city varchar(50) NOT NULL,
	province varchar(50) NOT NULL,
	provincecode char(2) NOT NULL,
	latitude float NOT NULL,
	longitude float NOT NULL
);

INSERT INTO ca (postalcode, city, province, provincecode, latitude, longitude) VALUES
('M5V 2T6', 'Toronto', 'Ontario', 'ON', 43.6429, -79.3957),
('M5H 2N2', 'Toronto', 'Ontario', 'ON', 43.6497, -79.3826),
('M4W 1A8', 'Toronto', 'Ontario', 'ON', 43.6796, -79.3775),
('M6G 3B7', 'Toronto', 'Ontario', 'ON', 43.6690, -79.4225),
('M4C 1B5', 'Toronto', 'Ontario', 'ON', 43.6955, -79.3183),
('M1B 5K7', 'Scarborough', 'Ontario', 'ON', 43.8067, -79.1944),
('L5B 2C9', 'Mississauga', 'Ontario', 'ON', 43.5806, -79.6288),
('L4C 4Y8', 'Richmond Hill', 'Ontario', 'ON', 43.8828, -79.4403),
('K1P 5G4', 'Ottawa', 'Ontario', 'ON', 45.4215, -75.6972),
('H2X 1Y4', 'Montreal', 'Quebec', 'QC', 45.5110, -73.5700),
('T2P 1J9', 'Calgary', 'Alberta', 'AB', 51.0486, -114.0708),
('V6B 4Y8', 'Vancouver', 'British Columbia', 'BC', 49.2800, -123.1146);
